/*
 * Saves the image from the Syncfusion image editor through the app's own image service instead of
 * the editor's default save, then returns to the previous page. The handler gets its services from
 * the app's Autofac container and reads and writes the file name and saved path on the
 * EditorViewModel binding context. It also shows a loading dialog that the finally block hides.
 */
using Autofac;
using BelraRo.Core;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Interfaces;
using BelraRo.Resources;
using BelraRo.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Forms.Xaml;
using BelraRo.ViewModels;

namespace BelraRo.Pages
{
    public partial class EditorPage : Base.BasePage
    {
        public EditorPage()
        {
            InitializeComponent();
        }

        async void editor_ImageSavingAsync(System.Object sender, Syncfusion.SfImageEditor.XForms.ImageSavingEventArgs args)
        {
            try
            {
                if (App.Current is BelraRo.IApp app)
                {
                    app.Container.Resolve<BelraRo.Interfaces.IDialogsService>().ShowLoading(AppResources.PleaseWait);
                }
                // Cancelling stops the editor's built-in save, and the bytes read from args.Stream
                // are saved below instead.
                args.Cancel = true;
                byte[] imageBinary = ((App.Current) as IApp).Container.Resolve<IImageContainer>().StreamToByteArray(args.Stream);
                var filename = (this.BindingContext as EditorViewModel).FileName;
                DebugLog.WriteLine("Image name |=> " + filename);
                // When editing an existing image, the old copy under MyDocuments/temp is deleted
                // and the save uses a new, time-based name.
                if ((this.BindingContext as EditorViewModel).BeginEdit)
                {
                    var currentpath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "temp", filename);
                    long ticks = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    string ext = ((App.Current) as IApp).Container.Resolve<IImageContainer>().GetFileExtension(currentpath);
                    // Example: 1234 milliseconds and a returned extension of png give
                    // IMG_1234.png.
                    filename = $"IMG_{Math.Abs(ticks)}.{ext}";
                    DebugLog.WriteLine("New Image name |=> " + filename);
                    ((App.Current) as IApp).Container.Resolve<IImageContainer>().DeleteFile(currentpath);
                }
                await Task.Delay(200);
                ((App.Current) as IApp).Container.Resolve<IImageContainer>().SaveImage(filename, imageBinary, c => {
                    (this.BindingContext as EditorViewModel) .pathAfterSaving = c;
                });
                await Task.Delay(500);
                await (this.BindingContext as EditorViewModel).GobackAsync(true);
                if (App.Current is BelraRo.IApp app1)
                {
                    app1.Container.Resolve<BelraRo.Interfaces.IDialogsService>().HideLoading();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the page stays open, and the finally block still
                // hides the loading dialog.
                DebugLog.WriteLine(ex.Message);
            }
            finally
            {
                if (App.Current is BelraRo.IApp app1)
                {
                    app1.Container.Resolve<BelraRo.Interfaces.IDialogsService>().HideLoading();
                }
            }
        }

    }
}
