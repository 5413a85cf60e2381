/*
 * Loads a PDF for display: Init converts the navigation argument to a string, hands it to the
 * platform file helper and publishes the returned stream through PdfDocumentStream, whose change
 * notification lets the bound viewer load it.
 */
using System;
using System.IO;
using BelraRo.Base;
using BelraRo.Interfaces;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class PdfViewerViewModel : BaseViewModel
    {
        Stream pdfDocumentStream;
        public Stream PdfDocumentStream
        {
            get => pdfDocumentStream;
            set
            {
                if (Equals(pdfDocumentStream, value)) return;
                pdfDocumentStream = value;
                OnPropertyChanged(nameof(PdfDocumentStream));
            }
        }
        public PdfViewerViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService) : base(app, dialogsService, navigationService, insightsService)
        {
        }
        public override void Init(object args)
        {
            base.Init(args);

            IFileHelperService fileHelperService = DependencyService.Get<IFileHelperService>();
            System.Threading.Tasks.Task.Run(() =>
            {
                // The stream is fetched and assigned inside the main-thread callback, so the
                // property change is raised on the UI thread the bound viewer runs on.
                Device.BeginInvokeOnMainThread(() =>
                {
                    PdfDocumentStream = fileHelperService.GetFileStream(Convert.ToString(args));
                });
            });
        }
    }
}
