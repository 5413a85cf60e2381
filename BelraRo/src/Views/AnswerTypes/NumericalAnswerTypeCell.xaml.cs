/*
 * Code-behind for a view cell whose NumericEntry holds a signed decimal typed as text. The minus
 * button toggles a leading "-", and the editing handlers rewrite partial input such as ".", "-."
 * or "5." into full forms like "0.00", "-0." or "5.00". Each handler queues its edit with
 * Device.BeginInvokeOnMainThread, so the text changes after the handler returns. Completion goes
 * through OnEnded, and text changes reach OnEditingChanged only on Android.
 */
using System;
using BelraRo.Core;

using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Effects;

using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views.AnswerTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumericalAnswerTypeCell : CustomViewCell
    {
        public NumericalAnswerTypeCell()
        {
            try
            {
                this.InitializeComponent();
                
            }
            catch (Exception ex)
            {
                // If InitializeComponent throws, the error is only logged and construction goes
                // on.
                DebugLog.WriteLine(ex.Message);
            }
        }

        void OnCompleted(object sender, EventArgs e)
        {
            try
            {
                // OnEnded never reads its arguments, so null sender and args are fine here.
                OnEnded(null, null);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        void MinusButtonItemTapped(object sender, EventArgs e)
        {
            try
            {
                // The surrounding try only covers queuing the work; an exception thrown later
                // inside the lambda is not caught by it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DebugLog.WriteLine("");

                    // This captures the text before normalisation and is refreshed at the end of
                    // the next block, so the toggle below works on the normalised text.
                    string val = NumericEntry.Text;

                    if (!string.IsNullOrEmpty(NumericEntry.Text))
                    {
                        if (NumericEntry.Text.Equals("."))
                        {
                            // A lone "." becomes "0.00", which then gets the minus sign: "." gives
                            // "-0.00".
                            NumericEntry.Text = string.Format("0{0}", string.Format("{0}00", NumericEntry.Text));
                        }
                    }

                    if (!string.IsNullOrEmpty(NumericEntry.Text))
                    {
                        var value_1 = NumericEntry.Text.Substring(0, 1);
                        // if first character is '.' then prepend 0
                        if (value_1.Equals("."))
                        {
                            // For example ".5" becomes "0.5", so that the minus check below sees a
                            // digit rather than a dot.
                            NumericEntry.Text = string.Format("0{0}", NumericEntry.Text);
                        }
                        val = NumericEntry.Text;
                    }

                    if (string.IsNullOrEmpty(val))
                    {
                        // val is null or empty here, so the entry becomes just "-", ready for
                        // digits.
                        NumericEntry.Text = "-" + val;
                    }
                    else
                    {
                        var value = val.Substring(0, 1);
                        // This toggles the sign: "-5" becomes "5", and "5" becomes "-5".
                        if (value.Equals("-"))
                        {
                            NumericEntry.Text = val.Substring(1);
                        }
                        else
                        {
                            NumericEntry.Text = "-" + val;
                        }
                    }

                    DebugLog.WriteLine(string.Format("Value is | {0}", NumericEntry.Text));

                });
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        void OnEditingChanged(object sender, EventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DebugLog.WriteLine(string.Format("Value is | {0}", NumericEntry.Text));

                    // Only a two-character text is checked, so the rewrite happens as soon as "-."
                    // is typed.
                    if (!string.IsNullOrEmpty(NumericEntry.Text) && NumericEntry.Text.Length == 2)
                    {
                        var value = NumericEntry.Text.Substring(0, 1);
                        var value_1 = NumericEntry.Text.Substring(1, 1);


                        if (value.Equals("-"))
                        {
                            if (value_1.Equals("."))
                            {
                                // "-." becomes "-0."; Substring(2) is empty at this length.
                                // Setting Text raises TextChanged again, but the new length is 3,
                                // so nothing more changes.
                                NumericEntry.Text = string.Format("-0.{0}", NumericEntry.Text.Substring(2));
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        void OnEnded(object sender, EventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!string.IsNullOrEmpty(NumericEntry.Text))
                    {
                        if (NumericEntry.Text.Equals("-"))
                        {
                            // A bare "-" left at the end of editing becomes "-0.00".
                            NumericEntry.Text = string.Format("{0}0.00", NumericEntry.Text);
                        }
                        else
                        {
                            var value_2 = NumericEntry.Text.Substring(NumericEntry.Text.Length - 1);
                            if (value_2.Equals("."))
                            {
                                // A trailing dot is filled out: "5." becomes "5.00", and "-."
                                // becomes "-.00", which the block below turns into "-0.00".
                                NumericEntry.Text = string.Format("{0}00", NumericEntry.Text);
                            }

                            // This first character is read before a "0" may be prepended. It is
                            // still "." after that happens, so the minus branch below is skipped
                            // for such input.
                            var value = NumericEntry.Text.Substring(0, 1);
                            // if first character is '.' then prepend 0
                            if (value.Equals("."))
                            {
                                NumericEntry.Text = string.Format("0{0}", NumericEntry.Text);
                            }

                            // The length check keeps Substring(1, 1) in range. For example, "-.5"
                            // passes the check and becomes "-0.5".
                            if (NumericEntry.Text.Length > 2)
                            {
                                var value_1 = NumericEntry.Text.Substring(1, 1);
                            
                                if (value.Equals("-"))
                                {
                                    if (value_1.Equals("."))
                                    {
                                        NumericEntry.Text = string.Format("-0.{0}", NumericEntry.Text.Substring(2));
                                    }
                                }
                            }

                        }
                    }
                    DebugLog.WriteLine(string.Format("Value is | {0}", NumericEntry.Text));
                });

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        void NumericEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // On other platforms this handler only enters the try and does nothing more.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    DebugLog.WriteLine(string.Format("Value is | {0}", NumericEntry.Text));
                    OnEditingChanged(sender, e);
                }

               
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
