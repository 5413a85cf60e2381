using System;
using BelraRo.Base;
using BelraRo.ViewModels;
using Xamarin.Forms.Xaml;
using ZXing;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeScanningPage : BasePage
    {
        public BarcodeScanningPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A typed code is handed to the view model as a scan result, the way the scanner reports one.
        /// </summary>
        void Scan_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(BarcodeEntry.Text))
                (BindingContext as BarcodeScanningViewModel)?.QRScanResultCommand.Execute(new Result(BarcodeEntry.Text, null, null, BarcodeFormat.CODE_128));
        }
    }
}
