/*
 * Code-behind for a Grid cell whose layout comes from compiled XAML. It exposes six of its
 * elements (a label, an entry, a scroll view, a stack layout, a frame and a cached image) through
 * lowercase properties. Each property reads and writes a backing member with a capitalised name
 * and raises a property-changed notification only when the stored element actually changes.
 */
using System;
using BelraRo.Core;
using BelraRo.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageAnswerTypeCell : Grid
    {
        public Label imageTitleLabel
        {
            set
            {
                // Assigning the element already stored, or null over null, returns early, so no
                // notification fires.
                if (object.Equals((object)this.ImageTitleLable, (object)value))
                    return;
                this.ImageTitleLable = value;
                // nameof yields the lowercase property name, so bindings and listeners must use
                // imageTitleLabel rather than the backing member's name; the other five setters
                // follow the same pattern.
                this.OnPropertyChanged(nameof(imageTitleLabel));
            }
            get
            {
                return this.ImageTitleLable;
            }
        }

        public CustomEntry imageEntry
        {
            set
            {
                if (object.Equals((object)this.ImageEntry, (object)value))
                    return;
                this.ImageEntry = value;
                this.OnPropertyChanged(nameof(imageEntry));
            }
            get
            {
                return this.ImageEntry;
            }
        }

        public ScrollView imageScrollView
        {
            set
            {
                if (object.Equals((object)this.ImageScrollView, (object)value))
                    return;
                this.ImageScrollView = value;
                this.OnPropertyChanged(nameof(imageScrollView));
            }
            get
            {
                return this.ImageScrollView;
            }
        }

        public StackLayout imageView
        {
            set
            {
                if (object.Equals((object)this.ImageView, (object)value))
                    return;
                this.ImageView = value;
                this.OnPropertyChanged(nameof(imageView));
            }
            get
            {
                return this.ImageView;
            }
        }

        public Frame imageViewFrame
        {
            set
            {
                if (object.Equals((object)this.ImageViewFrame, (object)value))
                    return;
                this.ImageViewFrame = value;
                this.OnPropertyChanged(nameof(imageViewFrame));
            }
            get
            {
                return this.ImageViewFrame;
            }
        }

        /// <summary>
        /// The image property follows the same compare-then-notify steps as the others, here for a
        /// CustomCachedImage.
        /// </summary>
        public CustomCachedImage selectImagesImage
        {
            set
            {
                if (object.Equals((object)this.SelectImagesImage, (object)value))
                    return;
                this.SelectImagesImage = value;
                this.OnPropertyChanged(nameof(selectImagesImage));
            }
            get
            {
                return this.SelectImagesImage;
            }
        }

        public ImageAnswerTypeCell()
        {
            try
            {
                // If building the XAML layout throws, only the message is logged and construction
                // still completes. The cell can then exist with some or all children unset, so the
                // properties above may return null.
                this.InitializeComponent();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

    }
}
