/*
 * Keeps a date picker, a text entry and the bound question's answer string in step, storing dates
 * as month/day/four-digit-year text. When the binding context changes, the picker is reloaded from
 * the stored answer, or the picker and answer are cleared. Picking a date writes the formatted
 * text on the main thread. The Done, Cancel and focus handlers fill in today's date or restore the
 * last confirmed value kept in _answer, and Android takes separate paths. Each handler catches
 * exceptions and only logs their message.
 */
using System;
using BelraRo.Core;
using BelraRo.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views.AnswerTypes
{
	// Learn more about making custom code visible in the Xamarin.Forms previewer
	// by visiting https://aka.ms/xamarinforms-previewer
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DateAnswerTypeCell : CustomViewCell
	{
		/// <summary>
		/// Last answer value captured by Done, which Cancel uses to restore the entry; it is
		/// emptied when the picker opens on an empty answer.
		/// </summary>
		private string _answer;

		public DateAnswerTypeCell()
		{
			try
			{
				InitializeComponent();
				// The selectable range runs from the start of 2000 to 1 January of the year ten
				// years ahead, so a cell built in year Y caps at 1 January of Y+10.
				Datepicker.MinimumDate = new DateTime(2000, 01, 01);
				Datepicker.MaximumDate = new DateTime(DateTime.Now.AddYears(10).Year, 1, 1);
				Datepicker.CancelSelected += DatePicker_CancelClicked;
				Datepicker.DatePickerDoneSelected += DatePicker_DoneClicked;
			}
			catch (Exception ex)
			{
				Core.DebugLog.WriteLine(ex.Message);
			}
		}
		private void DateSelectEvent(object sender, EventArgs e)
		{
			try
			{
				// With no stored answer, the picker starts at now and _answer is cleared so that
				// Cancel treats nothing as confirmed.
				Datepicker.Focus();
				if (string.IsNullOrEmpty(Question?.FormSubmissionAnswer?.AnswerValue))
				{
					Datepicker.Date = DateTime.Now;
					_answer = string.Empty;
				}
			}
			catch (Exception ex)
			{
				Core.DebugLog.WriteLine(ex.Message);
			}
		}
		protected override void OnBindingContextChanged()
		{
			try
			{
				base.OnBindingContextChanged();
				if (Question != null)
				{
					Question.IsClear = true;
				}
				// A stored answer in any invariant-parseable form is rewritten in the fixed
				// format; quoting the slashes stops the culture's date separator from replacing
				// them.
				if (!string.IsNullOrEmpty(Question?.FormSubmissionAnswer?.AnswerValue))
				{
					var getQuestions = Convert.ToDateTime(Question.FormSubmissionAnswer.AnswerValue, System.Globalization.CultureInfo.InvariantCulture);
					Datepicker.Date = getQuestions;
					Datepicker.CurrentSelectedDate = Question.FormSubmissionAnswer.AnswerValue = getQuestions.ToString("MM'/'dd'/'yyyy");
				}
				else
				{
					Datepicker.CurrentSelectedDate = string.Empty;
					Question.FormSubmissionAnswer.AnswerValue = string.Empty;
					// On Android, an empty answer is also broadcast as "ClearCellValue" through
					// MessagingCenter, with this cell as sender.
					if (Xamarin.Forms.Device.RuntimePlatform == "Android")
					{
						Xamarin.Forms.MessagingCenter.Send<CustomViewCell, string>(this, "ClearCellValue", "ClearCellValue");
					}
				}
			}
			catch (Exception ex)
			{
				Core.DebugLog.WriteLine(ex.Message);
			}
		}

		private void DatePicker_CancelClicked(object sender, EventArgs e)
		{
			try
			{
				DebugLog.WriteLine("Cancel Tapped");
				// Cancel with a confirmed answer restores it: Android keeps the entry's text,
				// while other platforms reset the entry to _answer, and the picker date is
				// re-parsed to match.
				if (!string.IsNullOrEmpty(_answer) && !string.IsNullOrEmpty(DateEntry.Text))
				{
					if (Xamarin.Forms.Device.RuntimePlatform == "Android")
						Question.FormSubmissionAnswer.AnswerValue = DateEntry.Text;
					else
						Question.FormSubmissionAnswer.AnswerValue = DateEntry.Text = _answer;
					var getQuestions = System.Convert.ToDateTime(Question.FormSubmissionAnswer.AnswerValue, System.Globalization.CultureInfo.InvariantCulture);
					Datepicker.Date = getQuestions;
				}
				else if (string.IsNullOrEmpty(_answer))
				{
					if (Xamarin.Forms.Device.RuntimePlatform == "Android")
						Question.FormSubmissionAnswer.AnswerValue = DateEntry.Text;
					else
						Question.FormSubmissionAnswer.AnswerValue = DateEntry.Text = string.Empty;
				}
			}
			catch (Exception ex)
			{
				Core.DebugLog.WriteLine(ex.Message);
			}
		}

		private void DatePicker_DoneClicked(object sender, EventArgs e)
		{
			DebugLog.WriteLine("Done Tapped");
			try
			{
				// Snapshot taken before today's date may be filled in below.
				this._answer = Question.FormSubmissionAnswer.AnswerValue;
				// With no answer and the picker still on today, today's date is written to the
				// answer, the entry and _answer in one chained assignment.
				if (string.IsNullOrEmpty(Question.FormSubmissionAnswer.AnswerValue) && Datepicker.Date == DateTime.Now.Date)
				{
					Question.FormSubmissionAnswer.AnswerValue = this._answer = this.DateEntry.Text = DateTime.Now.Date.ToString("MM'/'dd'/'yyyy");
					if ((Application.Current as IApp).ApplicationMode == Enum.AppMode.Inventory)
						Question.FormSubmissionAnswer.AnswerValue = this._answer = this.DateEntry.Text = DateTime.Now.ToString("MM'/'dd'/'yyyy");
				}
				if (Xamarin.Forms.Device.RuntimePlatform == "Android")
				{
					// On Android the value comes from sender cast to string, which is null when
					// sender is not a string.
					Question.FormSubmissionAnswer.AnswerValue = this._answer = DateEntry.Text = sender as string;
				}

			}
			catch (Exception ex)
			{
				Core.DebugLog.WriteLine(ex.Message);
			}
		}
		private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
		{
			try
			{
				var question = this.BindingContext as FormSubmissionQuestion;
				if (question != null)
				{
					// The lambda writes through both the BindingContext question and Question, so
					// both hold the new text.
					Device.BeginInvokeOnMainThread(() =>
					{
						try
						{
							DateEntry.Text = e.NewDate.ToString("MM'/'dd'/'yyyy");
							question.FormSubmissionAnswer.AnswerValue = Question.FormSubmissionAnswer.AnswerValue = e.NewDate.ToString("MM'/'dd'/'yyyy");
							if ((Application.Current as IApp).ApplicationMode == Enum.AppMode.Inventory)
								question.FormSubmissionAnswer.AnswerValue = Question.FormSubmissionAnswer.AnswerValue = e.NewDate.ToString("MM'/'dd'/'yyyy");
							DebugLog.WriteLine(question.FormSubmissionAnswer.AnswerValue);
						}
						catch (Exception ex)
						{
							Core.DebugLog.WriteLine(ex.Message);
						}
					});
				}
			}
			catch (Exception ex)
			{
				Core.DebugLog.WriteLine(ex.Message);
			}
		}

		private void Datepicker_Focused(object sender, FocusEventArgs e)
		{
			try
			{
				if (Xamarin.Forms.Device.RuntimePlatform == "Android")
				{
					DebugLog.WriteLine("Date Picker Focused Trgigger");
					// On Android, focusing an empty cell shows today straight away, so confirming
					// without changing the date still leaves a value.
					if (string.IsNullOrEmpty(Question?.FormSubmissionAnswer?.AnswerValue) && string.IsNullOrEmpty(DateEntry.Text) )
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							try
							{
								DateEntry.Text = DateTime.Now.Date.ToString("MM'/'dd'/'yyyy");
								Question.FormSubmissionAnswer.AnswerValue = DateTime.Now.Date.ToString("MM'/'dd'/'yyyy");
								if ((Application.Current as IApp).ApplicationMode == Enum.AppMode.Inventory)
								{
									this.Question.FormSubmissionAnswer.AnswerValue = DateTime.Now.ToString("MM'/'dd'/'yyyy");
								}
							}
							catch (Exception ex)
							{
								Core.DebugLog.WriteLine(ex.Message);
							}
						});
					}
				}
			}
			catch (Exception ex)
			{
				Core.DebugLog.WriteLine(ex.Message);
			}
		}
	}
}
