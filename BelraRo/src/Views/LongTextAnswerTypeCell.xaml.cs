/*
 * Cell whose layout loads from its compiled XAML; load failures are logged rather than thrown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LongTextAnswerTypeCell : CustomViewCell
    {
		public LongTextAnswerTypeCell()
        {
			try
			{
				InitializeComponent();
			}
            catch(Exception ex)
            {
				// Only the message is logged, and construction still completes, so the cell may
				// lack its layout.
				Core.DebugLog.WriteLine(ex.Message);
            }
		}
    }
}
