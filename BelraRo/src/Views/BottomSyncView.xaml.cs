/*
 * A Xamarin.Forms view whose constructor loads its compiled XAML layout, logging any exception
 * instead of letting construction fail.
 */
using System;
using BelraRo.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomSyncView : ContentView
    {
        public BottomSyncView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the view is still returned.
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
