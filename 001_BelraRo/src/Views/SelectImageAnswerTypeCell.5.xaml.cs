using BelraRo.Constants;
using BelraRo.Controls;
using BelraRo.Core;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autofac;
using BelraRo.Interfaces;
using FFImageLoading.Svg.Forms;
using Xamarin.CommunityToolkit.Behaviors.Internals;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.Views
{
    public partial class SelectImageAnswerTypeCell : CustomViewCell
    {
        public override async void OnChangeData()
        {
            var selectedImages = new ObservableCollection<string>();

            // Each non-empty entry must be a numeric image id; int.Parse throws on anything else,
            // and because this method is async void the exception is not caught here.
            foreach (var item in ImagesAnsewerValue)
            {
                if (string.IsNullOrEmpty(item)) continue;

                int currentItemId = int.Parse(item);
                var image = await _formAnswerImageRepository.FirstOrDefaultAsync(x => x.Id == currentItemId);

                // Ids with no stored record, or records without a path, are skipped, so the
                // thumbnails can be fewer than the ids in the answer.
                if (image != null && !string.IsNullOrEmpty(image.Path))
                {
                    var imagePath = image.Path;
                    // Only the file name after the last slash is kept and passed to the image
                    // container for a fresh path. For "a/b/photo.jpg" the index is 3, so the name
                    // is the 9 characters "photo.jpg". A path with no slash is used unchanged.
                    var lastSlashIndex = image.Path.LastIndexOf("/");
                    if (lastSlashIndex != -1)
                    {
                        var imageName = image.Path.Substring(lastSlashIndex + 1, image.Path.Length - lastSlashIndex - 1);
                        DebugLog.WriteLine("Image name : " + imageName);
                        imagePath = ((Application.Current as IApp).Container.Resolve<IImageContainer>()).GetImagePath(imageName);
                    }
                    selectedImages.Add(imagePath);
                }
            }
            // The collection is replaced rather than changed in place, so the raise of
            // SelectedImages below is what tells bindings to refresh.
            SelectedImages = new ObservableCollection<string>(selectedImages);
            try
            {
                OnPropertyChanged("SelectedImages");
                // ListViewHeight and MoreImagesText are raised together with SelectedImages so
                // that height and text are recomputed for the new count.
                OnPropertyChanged("ListViewHeight");
                OnPropertyChanged("MoreImagesText");
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            // On Android the cell is resized explicitly after its content changes.
            if (DeviceInfo.Platform == DevicePlatform.Android)
                Device.BeginInvokeOnMainThread(() =>
                {
                    ForceUpdateSize();
                });
        }

        async void DeleteAnImage(object selectedImagePath)
        {
            // The deletion works on a copy of the list, and SelectedImages is only replaced after
            // the stored record has been removed.
            var list = SelectedImages.ToList();
            var response = await (Application.Current as IApp)?.Container.Resolve<IDialogsService>().QuestionAsync("Delete this image", null, "Delete", "Cancel");
            if (response)
            {
                try
                {
                    if (selectedImagePath != null && list.Contains(selectedImagePath.ToString()))
                    {
                        var indexOfFileName = list.IndexOf(selectedImagePath.ToString());
                        if (indexOfFileName != -1)
                            list.Remove(selectedImagePath.ToString());

                        var formAnswerImages = await _formAnswerImageRepository.AllAsync();
                        if (formAnswerImages != null && formAnswerImages.Count > 0)
                        {
                            // The record is matched by its stored Path against the displayed path.
                            // When OnChangeData rebuilt the path from the image container, the two
                            // can differ, and then no record is deleted.
                            var image = formAnswerImages.FirstOrDefault(x => x.Path == selectedImagePath.ToString());
                            if (image != null)
                            {
                                await _formAnswerImageRepository.DeleteAsync(image);
                            }
                        }

                        try
                        {
                            SelectedImages = new ObservableCollection<string>(list);
                        }
                        catch
                        {
                        }
                        // The answer value is rebuilt after SelectedImages has been replaced, so
                        // it reflects the shortened list.
                        ReloadAnswerValue();

                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                OnPropertyChanged("SelectedImages");
                                OnPropertyChanged("ListViewHeight");
                                OnPropertyChanged("MoreImagesText");
                            }
                            catch (Exception ex)
                            {
                                DebugLog.WriteLine(ex.Message);
                            }
                        });
                        // A resize is only forced when the last image is removed. Android resizes
                        // the cell itself, while other platforms ask the parent EnhancedListView
                        // to update its native table.
                        if (SelectedImages.Count == 0)
                        {
                            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ForceUpdateSize();
                                });
                            else
                            {
                                if (This.Parent is EnhancedListView)
                                {
                                    // The parent is cached in the field, so a list found on an
                                    // earlier delete is still used if the parent is no longer an
                                    // EnhancedListView.
                                    enhancedListView = This.Parent as EnhancedListView;
                                }
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    enhancedListView?.ForceNativeTableUpdate(true);
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLine(ex.Message);
                }
            }
        }

        DataTemplate CreateSelectedImageTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var image = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 100
                };
                image.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackgroundColor");
                image.SetBinding(Image.SourceProperty, new Binding("."));
                var editTap = new TapGestureRecognizer();
                // Both taps bind to members of this cell through This, because the template's
                // binding context is the image path string.
                editTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("EditImageCommand", source: This));
                editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                image.GestureRecognizers.Add(editTap);
                grid.Children.Add(image);

                var closeIcon = new SvgCachedImage
                {
                    Margin = new Thickness(3),
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.End,
                    Source = "CloseRounded.svg",
                    TranslationX = 10,
                    TranslationY = -10,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 20
                };
                var deleteTap = new TapGestureRecognizer();
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DeleteAnImage", source: This));
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                closeIcon.GestureRecognizers.Add(deleteTap);
                grid.Children.Add(closeIcon);

                return grid;
            });
        }
    }
}
