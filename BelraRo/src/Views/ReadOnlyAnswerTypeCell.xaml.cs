/*
 * Builds a list cell from its compiled XAML layout, logging instead of throwing if loading fails.
 */
using BelraRo.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadOnlyAnswerTypeCell : CustomViewCell
    {
        public ReadOnlyAnswerTypeCell()
        {
            // On failure the cell is still created, possibly without its content, and only the
            // message is logged.
            try
            {
                InitializeComponent();
            }
            catch (System.Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }
        }
    }
}
