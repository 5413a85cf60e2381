/*
 * Creates a list cell from its compiled XAML layout; a failure while loading that layout is
 * logged, not thrown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextAnswerTypeCell : CustomViewCell
    {
        public TextAnswerTypeCell ()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the cell is still returned.
                Core.DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
