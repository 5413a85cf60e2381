// Stand-in for Syncfusion.SfListView.XForms: SfListView (a CollectionView whose tap raises ItemTapped) and its swipe.
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode { Height }

    public enum ListViewItemSwipeDirection { }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData) { ItemData = itemData; }
        public object ItemData { get; }
    }

    public class SwipeStartedEventArgs : CancelEventArgs
    {
        public SwipeStartedEventArgs(object itemData) { ItemData = itemData; }
        public object ItemData { get; }
    }

    public class SfListView : CollectionView
    {
        public SfListView()
        {
            SelectionMode = SelectionMode.Single;
            SelectionChanged += (s, e) =>
            {
                if (SelectedItem == null)
                {
                    return;
                }
                CurrentItem = SelectedItem;
                // The selection is cleared after each tap here, whereas Syncfusion's list view
                // keeps the tapped item selected.
                SelectedItem = null;
                ItemTapped?.Invoke(this, new ItemTappedEventArgs(CurrentItem));
            };
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;

        public object CurrentItem { get; private set; }
        public DataTemplate RightSwipeTemplate { get; set; }
        public bool AllowSwiping { get; set; }
        /// <summary>
        /// AutoFitMode, ItemSize and SelectionBackgroundColor are stored but never used in this
        /// stub.
        /// </summary>
        public AutoFitMode AutoFitMode { get; set; }
        public double ItemSize { get; set; }
        public Color SelectionBackgroundColor { get; set; }
        public double SwipeOffset { get; set; }

        // A right-to-left swipe on an item: the swipe view bound to it, or null when swiping is off or the handler cancels.
        public View SwipeItem(object itemData)
        {
            if (!AllowSwiping || RightSwipeTemplate == null)
            {
                return null;
            }
            var args = new SwipeStartedEventArgs(itemData);
            SwipeStarted?.Invoke(this, args);
            if (args.Cancel || !(RightSwipeTemplate.CreateContent() is View view))
            {
                return null;
            }
            view.BindingContext = itemData;
            view.WidthRequest = SwipeOffset;
            return view;
        }
    }
}

namespace Syncfusion.SfListView.XForms
{
    internal static class SfListViewMarker { }
}
