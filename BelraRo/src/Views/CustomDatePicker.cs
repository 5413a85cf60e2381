using System;
using Xamarin.Forms;

namespace BelraRo.Views
{
    /// <summary>
    /// Date picker whose platform dialog reports its Cancel and Done buttons; CurrentSelectedDate
    /// is the answer text the dialog starts from.
    /// </summary>
    public class CustomDatePicker : DatePicker
    {
        public event EventHandler CancelSelected;
        public event EventHandler DatePickerDoneSelected;

        public string CurrentSelectedDate { get; set; }
    }
}
