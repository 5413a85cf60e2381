/*
 * Connects a camera barcode scanner and the count buttons of the inventory count page to its view
 * model. The constructor resolves services from the locator, builds the title and enables controls
 * from the counting-mode flags. It also installs two view model callbacks that detach or reattach
 * the camera's barcode handler. Each scan detaches that handler, may drop a repeat of the previous
 * code, then on the main thread reattaches it, hands the code to the view model and closes the
 * modal. The count buttons do nothing while no item is selected.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Api;
using BelraRo.Api.Shared;
using BelraRo.Base;
using BelraRo.Models.Data;
using BelraRo.Models.Settings;
using BelraRo.Resources;
using BelraRo.Utils;
using BelraRo.ViewModels;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryCountSheetItemsPage : BasePage
    {
        private readonly DataService dataService;
        private readonly ApiService apiService;
        private readonly InventoryService inventoryService;

        public InventoryCountSheetItemsPage ()
        {
            InitializeComponent();

            dataService = Locator.Instance.Resolve<DataService>();
            apiService = Locator.Instance.Resolve<ApiService>();
            inventoryService = Locator.Instance.Resolve<InventoryService>();

            IncreaseFontSiteForGrid();
            // enabled is never changed, so every assignment below only switches things on;
            // controls whose mode flag is off keep their previous state.
            bool enabled = true;
            if (App.AppParameters.CountingModeQRCode || App.AppParameters.CountingModeQRType)
            {
                Title += " - QR Code";
                decriment.IsEnabled = enabled;
                resetCount.IsEnabled = enabled;
                ViewModel.IsQRScan = enabled;
            }
            if (App.AppParameters.CountingModeCount)
            {
                viewCamera.IsEnabled = enabled;
                closeCameraButton.IsEnabled = enabled;
                if (App.AppParameters.CountingModeCount && App.AppParameters.CountingModeQRType)
                    Title += " - QR Code - Count Product";
                else if (!App.AppParameters.CountingModeQRType)
                    Title += " - Count Product";
                
            }
            if (App.AppParameters.CountingModeQRType)
                ViewModel.IsAddLot = enabled;
            cameraView.BarCodeResultsHandler += CameraView_BarCodeResultsHandler;
            // After 500 ms on the main thread, this stops barcode delivery, hides the loading
            // overlay and the modal, and only then resets the QR count state.
            ViewModel.ActionCameraClose = () => {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(500);
                    if (cameraView != null)
                    {
                        cameraView.BarCodeResultsHandler -= CameraView_BarCodeResultsHandler;
                        await (Application.Current as App).HideLoadingAsync();
                        await this.HideModalAsync();
                        ViewModel.ResetVariablesQRCount();
                    }
                });
            };
            // Reattaches the barcode handler after the same 500 ms delay, so scanning resumes once
            // the camera is started again.
            ViewModel.ActionCameraStart = () => {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(500);
                    if (cameraView != null)
                    {
                        cameraView.BarCodeResultsHandler += CameraView_BarCodeResultsHandler;
                    }
                });
            };
            loading.IsVisible = enabled;
            InitQRListView();
        }

        protected override void OnAppearing()
        {
            Appearing();
            n_items = ViewModel.Items.Count;
            // Items must not be empty here, because Last() throws InvalidOperationException on an
            // empty sequence.
            itemsView.SelectedItem = ViewModel.Items.Last();
            this.BindingContext = ViewModel;
        }

        void CameraView_BarCodeResultsHandler(object sender, BarcodeResults r)
        {
            // Detaching first stops further frames from entering this method while the current
            // result is handled.
            cameraView.BarCodeResultsHandler -= CameraView_BarCodeResultsHandler;

			this.ViewModel.QRValue = "";
			string code = r.Text;
			// With duplicate checking on, a code equal to PreviousScan is ignored and the handler
			// is reattached at once.
			if (ViewModel.CheckDuplicatedQRExecuted())
			{
				if (code == ViewModel.PreviousScan)
				{
					cameraView.BarCodeResultsHandler += CameraView_BarCodeResultsHandler;
					return;
				}
			}

            // The 500 ms delay spaces out consecutive reads before the handler is reattached.
            // PreviousScan is updated only when duplicate checking is on.
            MainThread.BeginInvokeOnMainThread(async () => {
                await System.Threading.Tasks.Task.Delay(500);
                cameraView.BarCodeResultsHandler += CameraView_BarCodeResultsHandler;
                this.ViewModel.QRValue = code;
                await HideModalAsync();
                (Application.Current as App).HideLoadingSync();
				if (ViewModel.CheckDuplicatedQRExecuted())
				{
					ViewModel.QRCameraDuplicatedNotify = true;
					ViewModel.PreviousScan = code;
				}
			});
        }

        private void increment_Clicked(object sender, EventArgs e)
        {
            if (inventCountSheetItemNum.SelectedItem == null)
            {
                return;
            }

            ViewModel.incrementQR();
        }

        private void decriment_Clicked(object sender, EventArgs e)
        {
            if (inventCountSheetItemNum.SelectedItem == null)
            {
                return;
            }

            // A decrement is ignored when DecrementCount is below 1, for example 0, so the view
            // model is not asked to go lower.
            if (ViewModel.DecrementCount < 1)
            {
                return;
            }
            ViewModel.decrimentQR();
        }

        private void resetCount_Clicked(object sender, EventArgs e)
        {
            if (inventCountSheetItemNum.SelectedItem == null)
            {
                return;
            }

            ViewModel.resetQR();
        }

		private void SetSelectedItem(object itemToBeSelected, string value = "")
		{
            inventCountSheetItemNum.SelectedItem = itemToBeSelected;
        }
	}
}
