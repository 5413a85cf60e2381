/*
 * Page code-behind that builds its XAML, then after one second sets the header title grid's margin
 * on iOS only: zero when the bound view model shows the submit icon, otherwise shifted 10 units
 * left.
 */
using BelraRo.Base;
using BelraRo.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobsPage : BasePage
    {
        public JobsPage()
    	{
    		InitializeComponent();
            SetupConfiguration();
    	}

        /// <summary>
        /// Started from the constructor without being awaited, so the constructor returns before
        /// the delay ends.
        /// </summary>
        private async void SetupConfiguration()
        {
            await Task.Delay(1000);

            // On other platforms neither branch changes anything, so the XAML margin stays.
            if ((BindingContext as JobsViewModel).SubmitIconIsVisible)
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    HeaderTitleGrid.Margin = new Thickness(0, 0, 0, 0);
                }
            }
            else
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    HeaderTitleGrid.Margin = new Thickness(-10, 0, 0, 0);
                }
            }
        }
    }
}
