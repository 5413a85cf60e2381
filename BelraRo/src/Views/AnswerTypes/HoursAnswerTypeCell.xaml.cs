/*
 * Shows a form question as one labelled hour entry per rate. The question's EntryType lists the
 * rate names separated by '|', and the answer's AnswerValue holds the entered values in the same
 * order and format. When the binding context changes, the cell reads the stored answer into
 * HoursSavedAnswers through UpdateSavedAnswer, which fills in blank slots when no answer exists
 * yet. It then either builds the entry rows or refreshes the rows a recycled cell already holds,
 * and writes the list back to AnswerValue joined with '|'. Exceptions are caught and written to
 * DebugLog instead of propagating.
 */
using BelraRo.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views.AnswerTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HoursAnswerTypeCell : CustomViewCell
    {

        #region Private Variables
        /// <summary>
        /// Per-rate values in the same order as the rates in EntryType, so index i feeds the entry
        /// of row i.
        /// </summary>
        List<string> HoursSavedAnswers;
        #endregion


        /// <summary>
        /// If InitializeComponent throws, the error is only logged and the list stays null, which
        /// is why OnBindingContextChanged checks it for null before use.
        /// </summary>
        public HoursAnswerTypeCell()
        {
            try
            {
                InitializeComponent();
                HoursSavedAnswers = new List<string>();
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
                // Any binding context other than a FormSubmissionQuestion leaves the cell
                // unchanged.
                if (this.BindingContext is Core.Models.FormSubmissionQuestion model)
                {
                    Question = model;

                    if (!string.IsNullOrEmpty(model.EntryType))
                    {
                        // Each rate name becomes one row, so "A|B" gives two rows titled "A:" and
                        // "B:".
                        string[] strRates = model.EntryType.Split('|');

                        if (HoursMainView != null && HoursSavedAnswers != null)
                        {
                            // First bind creates one entry per rate. A recycled cell whose rate
                            // count differs is cleared so the entries are built again; otherwise it
                            // takes the branch below, which refreshes the titles and text.
                            if (HoursMainView.Children.Count != strRates.Length)
                            {
                                HoursMainView.Children.Clear();
                                HoursSavedAnswers.Clear();
                            }

                            // A cell that has no rows always gets here with both collections
                            // empty, because its zero row count never matches the rate count and
                            // the clear above runs.
                            if (HoursMainView.Children.Count == 0 && HoursSavedAnswers.Count == 0)
                            {

                                UpdateSavedAnswer(model);

                                // The flag is read once after loading, so every row in the loop
                                // below uses the same decision.
                                bool IsHoursSavedAnswers = HoursSavedAnswers.Count > 0;
                                for (int i = 0; i < strRates.Count(); i++)
                                {
                                    HoursItemTemplateView hoursItemTemplateView = new HoursItemTemplateView();

                                    // The template's parts are found by name. If the stack, title
                                    // or entry is missing, the row is still added, but with no
                                    // title or value.
                                    string stringHourHoldItemName = "HourStack";
                                    if (hoursItemTemplateView.FindByName<StackLayout>(stringHourHoldItemName) is StackLayout hourStack)
                                    {

                                        if (hourStack.FindByName<Label>("HourTitle") is Label hourTitle &&
                                            hourStack.FindByName<CustomEntry>("HoursCellEntry") is CustomEntry entryCellView)
                                        {
                                            hourTitle.Text = strRates[i] + ":";

                                            if (IsHoursSavedAnswers)
                                            {
                                                if (HoursSavedAnswers.Count > i)
                                                {
                                                    string strHourValue = HoursSavedAnswers[i];
                                                    // A null or empty slot shows as a blank entry.
                                                    entryCellView.Text = string.IsNullOrEmpty(strHourValue) ? "" : strHourValue;
                                                }
                                            }
                                        }

                                    }

                                    HoursMainView.Children.Add(hoursItemTemplateView);
                                }
                            }
                            else if (HoursMainView.Children.Count > 0 && HoursSavedAnswers.Count > 0)
                            {
                                UpdateSavedAnswer(model);

                                // Bounded by both counts, so a title is never read past the end of
                                // the rate array.
                                for (int i = 0; i < HoursMainView.Children.Count && i < strRates.Length; i++)
                                {
                                    if (HoursMainView.Children[i].FindByName<Label>("HourTitle") is Label hourTitle)
                                    {
                                        hourTitle.Text = strRates[i] + ":";
                                    }
                                }

                                if (HoursSavedAnswers != null && HoursSavedAnswers.Count > 0)
                                {
                                    for (int i = 0; i < HoursSavedAnswers.Count; i++)
                                    {
                                        if (HoursMainView.Children.Count > i)
                                        {
                                            if (HoursMainView.Children[i].FindByName<CustomEntry>("HoursCellEntry") is CustomEntry entryCellView)
                                            {
                                                string strHourValue = HoursSavedAnswers[i];
                                                entryCellView.Text = strHourValue;
                                            }
                                        }
                                    }

                                    // The saved list came from splitting AnswerValue, so joining
                                    // it again writes back the same '|'-separated value.
                                    model.FormSubmissionAnswer.AnswerValue = string.Join("|", HoursSavedAnswers);
                                }
                            }

                            // This runs after either branch and stores the saved list only when
                            // the answer is still empty.
                            if (string.IsNullOrEmpty(model?.FormSubmissionAnswer?.AnswerValue))
                            {
                                if (HoursSavedAnswers?.Count > 0)
                                {
                                    model.FormSubmissionAnswer.AnswerValue = string.Join("|", HoursSavedAnswers);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Loads HoursSavedAnswers from the stored answer. When there is no answer yet, it first
        /// stores a blank one in AnswerValue, so the list is not empty after a call that does not
        /// throw.
        /// </summary>
        private void UpdateSavedAnswer(Core.Models.FormSubmissionQuestion formSubmissionQuestion)
        {
            try
            {
                if (!string.IsNullOrEmpty(formSubmissionQuestion?.FormSubmissionAnswer?.AnswerValue))
                {
                    // Splitting a non-empty string always yields at least one element.
                    var UpdatedHourList =
                      formSubmissionQuestion.FormSubmissionAnswer.AnswerValue.Split('|')
                          .ToList();

                    HoursSavedAnswers.Clear();
                    HoursSavedAnswers = UpdatedHourList;
                }
                else
                {
                    // EntryType and FormSubmissionAnswer are used without null checks here. A null
                    // value throws, and the catch below logs the error and leaves the list as it
                    // was.
                    string[] strRates = formSubmissionQuestion.EntryType.Split('|');

                    string strSaveAnswer = string.Empty;
                    for (int i = 0; i < strRates.Count(); i++)
                    {
                        // One '|' is appended per rate, so two rates give "||", which the split
                        // below turns into three empty strings.
                        strSaveAnswer = $"{strSaveAnswer}|";
                    }

                    formSubmissionQuestion.FormSubmissionAnswer.AnswerValue = strSaveAnswer;

                    var UpdatedHourList =
                      formSubmissionQuestion.FormSubmissionAnswer.AnswerValue.Split('|')
                          .ToList();

                    HoursSavedAnswers.Clear();
                    HoursSavedAnswers = UpdatedHourList;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

    }
}
