/*
 * A Xamarin.Forms cell for answering a question with a time. When its binding context changes, it
 * reads the answer value type of a FormSubmissionQuestion, derives a minute step of 0, 5 or 15,
 * and sets the picker either to now rounded up to that step or to the current time. Tapping the
 * select control focuses the picker and hooks its property changes, which write the picked time as
 * 12-hour text into an entry; Clear empties that entry. Each handler logs exceptions instead of
 * letting them escape, and UI work is queued on the main thread.
 */
using BelraRo.Core;
using BelraRo.Core.Models;
using System;
using Xamarin.Forms;

namespace BelraRo.Views
{
    public partial class TimeAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// Step in minutes for the preset time; 0 means no rounding. The setter raises a change
        /// only when the value differs.
        /// </summary>
        public int MinuteIntervel
        {
            get => minuteIntervel;
            set
            {
                if (minuteIntervel == value)
                    return;
                minuteIntervel = value;
                OnPropertyChanged(nameof(MinuteIntervel));
            }
        }
        int minuteIntervel = 0;

        public TimeAnswerTypeCell()
        {
            try
            {
                InitializeComponent();
                timePicker.Time = DateTime.Now.TimeOfDay;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                // Queued on the main thread, so this runs after the override has returned and
                // touches the controls from the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (Question != null)
                        {
                            Question.IsClear = true;
                        }


                        if (this.BindingContext is FormSubmissionQuestion formSubmissionQuestion)
                        {
                            DebugLog.WriteLine(formSubmissionQuestion.FormSubmissionAnswer.AnswerValueType);
                            // Only these three strings are matched exactly; any other value,
                            // including a different casing, falls to the default of 0.
                            switch (formSubmissionQuestion.FormSubmissionAnswer.AnswerValueType)
                            {
                                case "TimePicker":
                                    MinuteIntervel = 0;
                                    break;
                                case "TimePicker5":
                                    MinuteIntervel = 5;
                                    break;
                                case "TimePicker15":
                                    MinuteIntervel = 15;
                                    break;
                                default:
                                    MinuteIntervel = 0;
                                    break;
                            }

                            // Zero means no step, so "TimePicker" and unknown types get the
                            // current time, as set in the constructor.
                            if (MinuteIntervel == 5 || MinuteIntervel == 15)
                            {
                                // Never reached with 0, which would make RoundUp divide by zero.
                                var time = RoundUp(TimeSpan.FromMinutes(MinuteIntervel));

                                timePicker.Time = time.TimeOfDay;
                            }
                            else
                            {
                                timePicker.Time = DateTime.Now.TimeOfDay;
                            }

                        }
                        // Raised even when the setter kept the old value, so bindings still
                        // refresh when the same step is bound again.
                        this.OnPropertyChanged(nameof(MinuteIntervel));
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                });
                
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Opens the picker and starts mirroring its changes into the text entry.
        /// </summary>
        private void TimeSelectEvent(object sender, EventArgs e)
        {
            try
            {
                timePicker.Focus();
                timePicker.PropertyChanged += TimePickerPropertyChanged;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        void TimePickerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Adds the picked time of day to midnight today, so it can be formatted as
                        // a DateTime.
                        var time = DateTime.Today.Add(timePicker.Time);

                        // hh:mm tt gives 12-hour text, for example 14:05 becomes 02:05 PM, with
                        // the AM/PM marker taken from the current culture.
                        TimePickerTextEntry.Text = $"{time:hh:mm tt}";

                        DebugLog.WriteLine($"{TimePickerTextEntry.Text}");
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {

                DebugLog.WriteLine(ex.Message);
            }
        }

        private void Clear_Clicked(object sender, EventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread (() => {
                    try
                    {
                        // Only the displayed text is cleared; the picker keeps its time.
                        this.TimePickerTextEntry.Text = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Rounds the current moment up to the next multiple of d by integer tick division. With d
        /// of 15 minutes, 10:07 becomes 10:15, while exactly 10:15:00 stays 10:15. Near midnight,
        /// 23:52 becomes 00:00 of the next day, so its time of day is 00:00.
        /// </summary>
        DateTime RoundUp(TimeSpan d)
        {
            return new DateTime((DateTime.Now.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks, DateTime.Now.Kind);
        }

    }
}
