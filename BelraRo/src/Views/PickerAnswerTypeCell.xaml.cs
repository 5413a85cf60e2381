/*
 * Builds the cell's XAML layout on construction; a load failure is logged instead of thrown.
 */
using BelraRo.Core;
using System;
using Xamarin.Forms;

namespace BelraRo.Views
{
    public partial class PickerAnswerTypeCell : CustomViewCell
    {
        public PickerAnswerTypeCell()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the cell is still created, possibly without its
                // layout.
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
