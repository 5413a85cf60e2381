/*
 * A XAML-compiled content view whose constructor only loads its markup, logging any load failure
 * instead of throwing it.
 */
using BelraRo.Core;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptySpaceView : ContentView
    {
        public EmptySpaceView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so callers still get a view, which may
                // lack its markup content.
                DebugLog.WriteLine(ex.Message, "/Users/runner/work/1/s/BelraRo/BelraRo/Views/EmptySpaceView.xaml.cs", ".ctor", 18);
            }
        }
    }
}
