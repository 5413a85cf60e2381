/*
 * Drives a three-column picker (sign, number, unit) for entering a temperature answer and keeps
 * the bound question's answer text in step with it. Tapping the cell parses the stored answer into
 * sign, number and unit, sizes the number column to match, preselects those values and opens the
 * picker. Each later selection change rebuilds the answer text and resizes the number column; OK
 * commits the selection and Cancel restores the text captured at the tap. The number column holds
 * "0" to "73" for minus Celsius, "0" to "49" for plus Celsius, "0" to "100" for minus Fahrenheit
 * and "0" to "120" for plus Fahrenheit. Text built from the picker drops the plus sign, so answers
 * look like "12°F" or "-5°C".
 */
using BelraRo.Core;
using BelraRo.Core.Models;
using BelraRo.ViewModels;
using Syncfusion.SfPicker.XForms;
using SelectionChangedEventArgs = Syncfusion.SfPicker.XForms.SelectionChangedEventArgs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views.AnswerTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemperatureAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// Backing list of the picker's columns: index 0 is the sign column, 1 the number column
        /// and 2 the unit column. Every method here reads those fixed indices, and index 1 is
        /// replaced by a new, shorter or longer column whenever the sign or unit changes.
        /// </summary>
        ObservableCollection<object> _temperatureList;
        public ObservableCollection<object> temperatureList
        {
            get { return _temperatureList; }
            set
            {
                if (Object.Equals(_temperatureList, value))
                    return;
                _temperatureList = value;
                OnPropertyChanged("temperatureList");
            }
        }

        /// <summary>
        /// Sign column. The code compares selections against these exact strings, "-" and "+".
        /// </summary>
        ObservableCollection<object> _temperatureSignList;
        ObservableCollection<object> temperatureSignList
        {
            get { return _temperatureSignList; }
            set
            {
                if (Object.Equals(_temperatureSignList, value))
                    return;
                _temperatureSignList = value;
                OnPropertyChanged("temperatureSignList");
            }
        }

        /// <summary>
        /// Unit column. Parsing takes the last two characters of the answer, which matches these
        /// two-character strings "°C" and "°F".
        /// </summary>
        ObservableCollection<object> _temperatureTypeList;
        ObservableCollection<object> temperatureTypeList
        {
            get { return _temperatureTypeList; }
            set
            {
                if (Object.Equals(_temperatureTypeList, value))
                    return;
                _temperatureTypeList = value;
                OnPropertyChanged("temperatureTypeList");
            }
        }

        /// <summary>
        /// Digit list "0" to "120" built once. Replacing temperatureList[1] leaves this list
        /// untouched, so it keeps all 121 entries: ManageDigitList uses it for the plus Fahrenheit
        /// containment check and for entry [1], which is always "1".
        /// </summary>
        ObservableCollection<object> _temperatureDigitList;
        ObservableCollection<object> temperatureDigitList
        {
            get { return _temperatureDigitList; }
            set
            {
                if (Object.Equals(_temperatureDigitList, value))
                    return;
                _temperatureDigitList = value;
                OnPropertyChanged("temperatureDigitList");
            }
        }

        /// <summary>
        /// Master digit list that is never changed. Each resize takes a prefix of it; for example,
        /// Take(74) yields "0" to "73".
        /// </summary>
        ObservableCollection<object> _temperatureDigitMainList;
        ObservableCollection<object> temperatureDigitMainList
        {
            get { return _temperatureDigitMainList; }
            set
            {
                if (Object.Equals(_temperatureDigitMainList, value))
                    return;
                _temperatureDigitMainList = value;
                OnPropertyChanged("temperatureDigitMainList");
            }
        }

        /// <summary>
        /// Always assigned together with picker.SelectedItem as a three-element collection [sign,
        /// number, unit]. ObservableCollection compares by reference, so each newly built
        /// collection passes the equality check and raises the notification.
        /// </summary>
        object _selectedTemperature;
        public object SelectedTemperature
        {
            get { return _selectedTemperature; }
            set
            {
                if (Object.Equals(_selectedTemperature, value))
                    return;
                _selectedTemperature = value;
                OnPropertyChanged("SelectedTemperature");
            }
        }

        /// <summary>
        /// Answer text captured when the cell is tapped; the Cancel handler writes it back.
        /// </summary>
        String previousValue = "";
        /// <summary>
        /// Parts parsed from the stored answer. They are reset at each parse and stay empty when
        /// the answer is not 4 to 6 characters long after the sign is added.
        /// </summary>
        String sign = "";
        String digits = "";
        String type = "";

        /// <summary>
        /// isFirstOpen starts false, so the first SelectionChanged is ignored and only sets it.
        /// isCollectionChanged is set when the non-Android parse path shrinks the number column; it
        /// makes the next ManageDigitList skip its iOS reselection once, and that method then
        /// clears it.
        /// </summary>
        bool isFirstOpen, isCollectionChanged;
        /// <summary>
        /// Builds the three columns and hands them to the picker; any failure is only logged.
        /// </summary>
        public TemperatureAnswerTypeCell()
        {
            try
            {
                InitializeComponent();
                temperatureList = new ObservableCollection<object>();
                temperatureSignList = new ObservableCollection<object>();
                temperatureDigitList = new ObservableCollection<object>();
                temperatureDigitMainList = new ObservableCollection<object>();
                temperatureTypeList = new ObservableCollection<object>();
                temperatureTypeList.Add("°C");
                temperatureTypeList.Add("°F");
                temperatureSignList.Add("-");
                temperatureSignList.Add("+");
                // 0 to 120 inclusive gives 121 entries, which is the largest column size (plus
                // Fahrenheit) and the count the parse path tests for.
                for (int i = 0; i <= 120; i++)
                {
                    temperatureDigitList.Add(i.ToString());
                    temperatureDigitMainList.Add(i.ToString());
                }
                // The order of these Adds fixes the column indices [0], [1] and [2] used
                // throughout.
                temperatureList.Add(temperatureSignList);
                temperatureList.Add(temperatureDigitList);
                temperatureList.Add(temperatureTypeList);
                picker.ItemsSource = temperatureList;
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
                // Sets IsClear on the base cell's Question each time the binding context changes,
                // before the form check below.
                if (Question != null)
                {
                    Question.IsClear = true;
                }
                if (this.BindingContext is FormSubmissionQuestion && Parent.BindingContext is NewFormViewModel)
                {
                    // Only when the cell edits a question inside the new-form view model: the
                    // picker gets a new outer collection that holds the same three column objects.
                    picker.ItemsSource = new ObservableCollection<object>(temperatureList);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reacts to each wheel change while the picker is open, rebuilding the answer and resizing
        /// the number column. Exceptions are swallowed.
        /// </summary>
        private void picker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Requires the multi-column source (more than one column) and a list-shaped
                // selection.
                if (picker.ItemsSource != null && e.NewValue is System.Collections.IList && (picker.ItemsSource as System.Collections.IList).Count > 1)
                {
                    FormSubmissionQuestion question = BindingContext as FormSubmissionQuestion;
                    if (question != null && Parent.BindingContext is NewFormViewModel)
                    {
                        // The first change after construction is skipped and only sets the flag.
                        // Every later change clears the answer and lets ManageDigitList rebuild
                        // it.
                        if (isFirstOpen)
                        {
                            // This clearing is required because ManageDigitList appends to
                            // AnswerValue with +=; without it, values would pile up, as in
                            // "-5°C-6°C".
                            question.FormSubmissionAnswer.AnswerValue = String.Empty;
                            ManageDigitList(e.NewValue, question);
                        }
                        else
                        {
                            isFirstOpen = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Resizes the number column to the range allowed for the selected sign and unit, then
        /// appends the selected parts to the answer. The resize and any reselection run as queued
        /// main-thread work, while the text is built directly from NewValue. NewValue is expected
        /// to be [sign, number, unit].
        /// </summary>
        public void ManageDigitList(Object NewValue, FormSubmissionQuestion question)
        {
            try
            {
                // Index 2 is read without a count check; a shorter list throws, and the outer
                // catch silently ends the method.
                if ((NewValue as System.Collections.IList).Count > 0)
                {
                    // Minus Celsius: Take(74) gives "0" to "73".
                    if ((NewValue as System.Collections.IList)[0].Equals("-") && (NewValue as System.Collections.IList)[2].Equals("°C"))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // The column is replaced by a new collection, so temperatureDigitList
                            // still holds the full "0" to "120".
                            temperatureList[1] = new ObservableCollection<object>(temperatureDigitMainList.Take(74));
                            // Reassigning ItemsSource makes the picker read the replaced column.
                            picker.ItemsSource = temperatureList;
                            // On iOS the selection is set again by hand after a column swap. A
                            // number still in the new number column is kept. Any other number is
                            // replaced by the last entry of that column.
                            if (DeviceInfo.Platform == DevicePlatform.iOS && !isCollectionChanged)
                            {
                                if ((temperatureList[1] as ObservableCollection<object>).Contains((NewValue as System.Collections.IList)[1]))
                                {
                                    object selectedTemp = picker.SelectedItem = SelectedTemperature = new ObservableCollection<object>{
                                (NewValue as System.Collections.IList)[0].ToString(),
                                (NewValue as System.Collections.IList)[1].ToString(),
                                (NewValue as System.Collections.IList)[2].ToString()
                            };
                                }
                                else
                                {
                                    object selectedTemp = picker.SelectedItem = SelectedTemperature = new ObservableCollection<object>{
                                (NewValue as System.Collections.IList)[0].ToString(),
                                (temperatureList[1] as ObservableCollection<object>).LastOrDefault(),
                                (NewValue as System.Collections.IList)[2].ToString()
                            };
                                }
                            }

                            // Minus zero is moved to one on every platform.
                            // temperatureDigitList[1] is "1", so ["-", "0", "°C"] becomes ["-",
                            // "1", "°C"].
                            if ((NewValue as System.Collections.IList)[1].ToString() == "0")
                            {
                                object selectedTemp = picker.SelectedItem = SelectedTemperature = new ObservableCollection<object>{
                                (NewValue as System.Collections.IList)[0].ToString(),
                                temperatureDigitList[1],
                                (NewValue as System.Collections.IList)[2].ToString()
                            };
                            }
                            // Clears the flag set by the parse path, so at most one reselection is
                            // skipped.
                            isCollectionChanged = false;

                        });
                    }
                    else if ((NewValue as System.Collections.IList)[0].Equals("+") && (NewValue as System.Collections.IList)[2].Equals("°C"))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Plus Celsius: Take(50) gives "0" to "49". For example, on iOS a
                            // selected "60" is reselected as the last entry, "49". There is no
                            // zero-to-one step here, and the flag is cleared only inside the iOS
                            // block.
                            temperatureList[1] = new ObservableCollection<object>(temperatureDigitMainList.Take(50));
                            picker.ItemsSource = temperatureList;
                            if (DeviceInfo.Platform == DevicePlatform.iOS)
                            {
                                if (!isCollectionChanged)
                                {
                                    if ((temperatureList[1] as ObservableCollection<object>).Contains((NewValue as System.Collections.IList)[1]))
                                    {
                                        object selectedTemp = picker.SelectedItem = SelectedTemperature = new ObservableCollection<object>{
                                    (NewValue as System.Collections.IList)[0].ToString(),
                                    (NewValue as System.Collections.IList)[1].ToString(),
                                    (NewValue as System.Collections.IList)[2].ToString()
                                };
                                    }
                                    else
                                    {
                                        object selectedTemp = picker.SelectedItem = SelectedTemperature = new ObservableCollection<object>{
                                    (NewValue as System.Collections.IList)[0].ToString(),
                                    (temperatureList[1] as ObservableCollection<object>).LastOrDefault(),
                                    (NewValue as System.Collections.IList)[2].ToString()
                                };
                                    }

                                }
                                isCollectionChanged = false;
                            }
                        });
                    }
                    else if ((NewValue as System.Collections.IList)[0].Equals("-") && (NewValue as System.Collections.IList)[2].Equals("°F"))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Minus Fahrenheit: Take(101) gives "0" to "100".
                            temperatureList[1] = new ObservableCollection<object>(temperatureDigitMainList.Take(101));
                            picker.ItemsSource = temperatureList;
                            if (DeviceInfo.Platform == DevicePlatform.iOS && !isCollectionChanged)
                            {
                                if ((temperatureList[1] as ObservableCollection<object>).Contains((NewValue as System.Collections.IList)[1]))
                                {
                                    object selectedTemp = picker.SelectedItem = SelectedTemperature = new ObservableCollection<object>{
                                (NewValue as System.Collections.IList)[0].ToString(),
                                (NewValue as System.Collections.IList)[1].ToString(),
                                (NewValue as System.Collections.IList)[2].ToString()
                            };
                                }
                                else
                                {
                                    object selectedTemp = picker.SelectedItem = SelectedTemperature = new ObservableCollection<object>{
                                (NewValue as System.Collections.IList)[0].ToString(),
                                (temperatureList[1] as ObservableCollection<object>).LastOrDefault(),
                                (NewValue as System.Collections.IList)[2].ToString()
                            };
                                }
                            }

                            // Same minus-zero rule as for Celsius: "0" is replaced by "1" from
                            // temperatureDigitList.
                            if ((NewValue as System.Collections.IList)[1].ToString() == "0")
                            {
                                object selectedTemp = picker.SelectedItem = SelectedTemperature = new ObservableCollection<object>{
                                (NewValue as System.Collections.IList)[0].ToString(),
                                temperatureDigitList[1],
                                (NewValue as System.Collections.IList)[2].ToString()
                            };
                            }
                            isCollectionChanged = false;
                        });
                    }
                    else if ((NewValue as System.Collections.IList)[0].Equals("+") && (NewValue as System.Collections.IList)[2].Equals("°F"))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Plus Fahrenheit: Take(121) restores the full "0" to "120", so the
                            // checks below against temperatureDigitList match the new column
                            // exactly.
                            temperatureList[1] = new ObservableCollection<object>(temperatureDigitMainList.Take(121));
                            object selectedTemp = null;
                            picker.ItemsSource = temperatureList;
                            if (DeviceInfo.Platform == DevicePlatform.iOS)
                            {
                                if (!isCollectionChanged)
                                {
                                    if (temperatureDigitList.Contains((NewValue as System.Collections.IList)[1]))
                                    {
                                        selectedTemp = picker.SelectedItem = SelectedTemperature = new ObservableCollection<object>
                                        {
                                            (NewValue as System.Collections.IList)[0].ToString(),
                                            (NewValue as System.Collections.IList)[1].ToString(),
                                            (NewValue as System.Collections.IList)[2].ToString()
                                        };
                                    }
                                    else
                                    {
                                        selectedTemp = picker.SelectedItem = SelectedTemperature = new ObservableCollection<object>{
                                    (NewValue as System.Collections.IList)[0].ToString(),
                                    temperatureDigitList.LastOrDefault(),
                                    (NewValue as System.Collections.IList)[2].ToString()
                                };
                                    }
                                }
                                isCollectionChanged = false;
                            }
                        });
                    }
                }
                // The text comes from NewValue itself, not from any selection the queued work
                // sets. For example, ["-", "12", "°C"] gives "-12°C" and ["+", "12", "°F"] gives
                // "12°F".
                foreach (var selectedItem in NewValue as System.Collections.IList)
                {
                    // Skipping "+" means positive answers are stored unsigned.
                    if (!selectedItem.Equals("+"))
                    {
                        question.FormSubmissionAnswer.AnswerValue += selectedItem.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The order matters here. previousValue is captured before parsing, because parsing may
        /// rewrite AnswerValue; the picker is opened only after its columns and selection match the
        /// stored answer.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                FormSubmissionQuestion question = BindingContext as FormSubmissionQuestion;
                if (question != null && Parent.BindingContext is NewFormViewModel)
                {
                    previousValue = question.FormSubmissionAnswer.AnswerValue;
                }
                manageSelectedItemFromExistingAnswerValue();
                picker.IsOpen = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Commits the selection shown when OK is pressed: the answer is rebuilt from NewValue,
        /// without "+", and shown in pickerEntry.
        /// </summary>
        private void picker_OkButtonClicked(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.NewValue != null && e.NewValue is System.Collections.IList)
                {
                    FormSubmissionQuestion question = BindingContext as FormSubmissionQuestion;
                    if (question != null && Parent.BindingContext is NewFormViewModel)
                    {
                        // Cleared first because the loop appends.
                        question.FormSubmissionAnswer.AnswerValue = String.Empty;
                        foreach (var selectedItem in e.NewValue as System.Collections.IList)
                        {
                            if (!selectedItem.Equals("+"))
                            {
                                question.FormSubmissionAnswer.AnswerValue += selectedItem.ToString();
                            }
                        }
                        pickerEntry.Text = question.FormSubmissionAnswer.AnswerValue;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Discards edits made while the picker was open. It restores the text captured at the tap
        /// and re-parses it, so the wheels show the restored answer again.
        /// </summary>
        private void picker_CancelButtonClicked(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.OldValue != null && e.OldValue is System.Collections.IList)
                {
                    FormSubmissionQuestion question = BindingContext as FormSubmissionQuestion;
                    if (question != null && Parent.BindingContext is NewFormViewModel)
                    {
                        question.FormSubmissionAnswer.AnswerValue = previousValue;
                        manageSelectedItemFromExistingAnswerValue();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Parses the stored answer into sign, digits and type, sizes the number column for that
        /// sign and unit, and selects the three parts. Android swaps in a fresh prefix of the
        /// master list. Other platforms merge with, then trim, the current column and flag any
        /// shrink for ManageDigitList. An empty answer gets the default selection ["-", "1", "°C"].
        /// </summary>
        public void manageSelectedItemFromExistingAnswerValue()
        {
            try
            {
                FormSubmissionQuestion question = BindingContext as FormSubmissionQuestion;
                if (question != null && Parent.BindingContext is NewFormViewModel)
                {
                    if (!String.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue))
                    {
                        sign = "";
                        digits = "";
                        type = "";
                        // A plus is added temporarily so that every answer starts with a
                        // one-character sign before the length-based split; for example, "12°C"
                        // becomes "+12°C".
                        if (!question.FormSubmissionAnswer.AnswerValue.Contains("-"))
                        {
                            question.FormSubmissionAnswer.AnswerValue = "+" + question.FormSubmissionAnswer.AnswerValue;
                        }
                        // One-digit number: for "+5°C", Substring(0, 1) is "+" and Substring(1, 1)
                        // is "5".
                        if (question.FormSubmissionAnswer.AnswerValue.Length == 4)
                        {
                            sign = question.FormSubmissionAnswer.AnswerValue.Substring(0, question.FormSubmissionAnswer.AnswerValue.Length - 3);
                            digits = question.FormSubmissionAnswer.AnswerValue.Substring(question.FormSubmissionAnswer.AnswerValue.Length - 3, question.FormSubmissionAnswer.AnswerValue.Length - 3);
                        }
                        // Two-digit number: for "+12°C", Length - 4 is 1 and Length - 3 is 2, so
                        // digits are Substring(1, 2), which is "12".
                        if (question.FormSubmissionAnswer.AnswerValue.Length == 5)
                        {
                            sign = question.FormSubmissionAnswer.AnswerValue.Substring(0, question.FormSubmissionAnswer.AnswerValue.Length - 4);
                            digits = question.FormSubmissionAnswer.AnswerValue.Substring(question.FormSubmissionAnswer.AnswerValue.Length - 4, question.FormSubmissionAnswer.AnswerValue.Length - 3);
                        }
                        // Three-digit number: for "+120°F", digits are Substring(1, 3), which is
                        // "120". Any other length leaves sign and digits empty, and then none of
                        // the resize branches below match.
                        if (question.FormSubmissionAnswer.AnswerValue.Length == 6)
                        {
                            sign = question.FormSubmissionAnswer.AnswerValue.Substring(0, question.FormSubmissionAnswer.AnswerValue.Length - 5);
                            digits = question.FormSubmissionAnswer.AnswerValue.Substring(question.FormSubmissionAnswer.AnswerValue.Length - 5, question.FormSubmissionAnswer.AnswerValue.Length - 3);
                        }

                        // The unit is the last two characters; for example, "+12°C" gives "°C".
                        type = question.FormSubmissionAnswer.AnswerValue.Substring(question.FormSubmissionAnswer.AnswerValue.Length - 2);
                        // Removes the temporary plus so the stored answer keeps its unsigned form.
                        if (sign.Contains("+") && question.FormSubmissionAnswer.AnswerValue.Contains("+"))
                        {
                            question.FormSubmissionAnswer.AnswerValue = question.FormSubmissionAnswer.AnswerValue.Replace("+", "");
                        }
                        // On Android the number column is replaced by a fresh prefix of the master
                        // list, using the same sizes as ManageDigitList.
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            if (!string.IsNullOrEmpty(sign) && sign.Contains("-") && type.Contains("°C"))
                            {
                                temperatureList[1] = new ObservableCollection<object>(temperatureDigitMainList.Take(74));
                                picker.ItemsSource = temperatureList;
                            }
                            else if (!string.IsNullOrEmpty(sign) && sign.Contains("+") && type.Contains("°C"))
                            {
                                temperatureList[1] = new ObservableCollection<object>(temperatureDigitMainList.Take(50));
                                picker.ItemsSource = temperatureList;
                            }
                            else if (!string.IsNullOrEmpty(sign) && sign.Contains("-") && type.Contains("°F"))
                            {
                                temperatureList[1] = new ObservableCollection<object>(temperatureDigitMainList.Take(101));
                                picker.ItemsSource = temperatureList;
                            }
                            else if (!string.IsNullOrEmpty(sign) && sign.Contains("+") && type.Contains("°F"))
                            {
                                temperatureList[1] = new ObservableCollection<object>(temperatureDigitMainList.Take(121));
                                picker.ItemsSource = temperatureList;
                            }
                            // The selection is queued to the main thread, so it is applied after
                            // the ItemsSource reassignment above.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                object selectedTemp = picker.SelectedItem = SelectedTemperature = new ObservableCollection<object>{
                            (sign),
                            (digits),
                            (type)
                        };
                            });
                        }
                        else
                        {
                            // On other platforms the current column is copied, merged with the
                            // wanted prefix and trimmed, instead of being swapped out.
                            List<Object> temp = new List<object>();
                            try
                            {
                                // The column is an ObservableCollection after the constructor or
                                // ManageDigitList, and a List after this method. In the List case
                                // the cast gives null and this constructor throws, so the catch
                                // copies it as a List.
                                temp = new List<Object>(temperatureList[1] as ObservableCollection<object>);
                            }
                            catch (Exception ex)
                            {
                                temp = new List<Object>(temperatureList[1] as List<object>);
                            }
                            // Every column is a prefix of "0" to "120". Appending all 121 entries
                            // and taking Distinct, which keeps first occurrences in order,
                            // therefore always gives "0" to "120".
                            if (!String.IsNullOrEmpty(sign) && sign.Contains("+") && type.Contains("°F"))
                            {
                                temp.AddRange(temperatureDigitMainList.Take(121));
                                List<Object> data = new List<Object>(temp.Distinct().ToList());
                                temperatureList[1] = data;
                                picker.ItemsSource = temperatureList;
                            }
                            else if (!String.IsNullOrEmpty(sign) && sign.Contains("-") && type.Contains("°F"))
                            {
                                // For a full column, appending 101 entries and then removing
                                // indices 101 to 120 drops "101" to "120"; Distinct removes the
                                // appended duplicates, leaving "0" to "100". The column shrank, so
                                // the flag tells ManageDigitList to skip one reselection.
                                if (temp.Count == 121)
                                {
                                    temp.AddRange(temperatureDigitMainList.Take(101));
                                    temp.RemoveRange(101, 20);
                                    List<Object> data = new List<Object>(temp.Distinct().ToList());
                                    isCollectionChanged = true;
                                    temperatureList[1] = data;
                                    picker.ItemsSource = temperatureList;
                                }
                                else
                                {
                                    // A 50-, 74- or 101-entry column merged with "0" to "100"
                                    // gives "0" to "100".
                                    temp.AddRange(temperatureDigitMainList.Take(101));
                                    List<Object> data = new List<Object>(temp.Distinct().ToList());
                                    temperatureList[1] = data;
                                    picker.ItemsSource = temperatureList;
                                }
                            }
                          
                            else if (!String.IsNullOrEmpty(sign) && sign.Contains("+") && type.Contains("°C"))
                            {
                                // The removal count is always the old count minus 50, which
                                // deletes exactly the old entries past "49": 121 removes 71, 101
                                // removes 51 and 74 removes 24. Each of these cases gives "0" to
                                // "49" and sets the flag.
                                if (temp.Count == 121)
                                {
                                    temp.AddRange(temperatureDigitMainList.Take(50));
                                    temp.RemoveRange(50, 71);
                                    List<Object> data = new List<Object>(temp.Distinct().ToList());
                                    isCollectionChanged = true;
                                    temperatureList[1] = data;
                                    picker.ItemsSource = temperatureList;
                                }
                                else if(temp.Count == 101)
                                {
                                    temp.AddRange(temperatureDigitMainList.Take(50));
                                    temp.RemoveRange(50, 51);
                                    List<Object> data = new List<Object>(temp.Distinct().ToList());
                                    isCollectionChanged = true;
                                    temperatureList[1] = data;
                                    picker.ItemsSource = temperatureList;
                                }
                                else if(temp.Count == 74)
                                {
                                    temp.AddRange(temperatureDigitMainList.Take(50));
                                    temp.RemoveRange(50, 24);
                                    List<Object> data = new List<Object>(temp.Distinct().ToList());
                                    isCollectionChanged = true;
                                    temperatureList[1] = data;
                                    picker.ItemsSource = temperatureList;
                                }
                                else
                                {
                                    // A column that already has 50 entries stays "0" to "49".
                                    temp.AddRange(temperatureDigitMainList.Take(50));
                                    List<Object> data = new List<Object>(temp.Distinct().ToList());
                                    temperatureList[1] = data;
                                    picker.ItemsSource = temperatureList;
                                }
                            }
                            // This is an if rather than an else if, but sign and unit pairs
                            // exclude each other, so at most one resize branch runs. Here 121
                            // removes 47 at index 74 and 101 removes 27, each leaving "0" to "73".
                            if (!String.IsNullOrEmpty(sign) && sign.Contains("-") && type.Contains("°C"))
                            {
                                if (temp.Count == 121)
                                {
                                    temp.AddRange(temperatureDigitMainList.Take(74));
                                    temp.RemoveRange(74, 47);
                                    List<Object> data = new List<Object>(temp.Distinct().ToList());
                                    isCollectionChanged = true;
                                    temperatureList[1] = data;
                                    picker.ItemsSource = temperatureList;
                                }
                                else if(temp.Count == 101)
                                {
                                    temp.AddRange(temperatureDigitMainList.Take(74));
                                    temp.RemoveRange(74, 27);
                                    List<Object> data = new List<Object>(temp.Distinct().ToList());
                                    isCollectionChanged = true;
                                    temperatureList[1] = data;
                                    picker.ItemsSource = temperatureList;
                                }
                                else
                                {
                                    // A 50-entry column merged with "0" to "73" gives "0" to "73";
                                    // a 74-entry column is unchanged.
                                    temp.AddRange(temperatureDigitMainList.Take(74));
                                    List<Object> data = new List<Object>(temp.Distinct().ToList());
                                    temperatureList[1] = data;
                                    picker.ItemsSource = temperatureList;
                                }
                            }
                            // On this path the selection is set directly, not queued.
                            object tryObj = picker.SelectedItem = SelectedTemperature = new ObservableCollection<object>{
                                (sign),
                                (digits),
                                (type)
                                };
                        }
                    }
                    else
                    {
                        // With no stored answer, the picker gets a fresh outer collection over the
                        // same columns; the number column keeps whatever size it had.
                        picker.ItemsSource = new ObservableCollection<object>(temperatureList);
                        object tryObj = picker.SelectedItem = SelectedTemperature = new ObservableCollection<object>() { "-", "1", "°C" }; ;
                        // This also turns a null answer into an empty string.
                        question.FormSubmissionAnswer.AnswerValue = "";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

    }
}
