using System;
using BelraRo.Core;
using BelraRo.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views.AnswerTypes
{
    public partial class NumericalSliderAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// Stays false until a question has been bound. While it is false, the next ValueChanged
        /// writes nothing and only sets it to true.
        /// </summary>
        public bool isContextChanged;

        private string _answerValue;

        public string AnswerValue
        {
            get => _answerValue;
            set
            {
                // Ordinal comparison, so setting the same text again (null included) raises no
                // PropertyChanged.
                if (string.Equals(_answerValue, value, StringComparison.Ordinal))
                    return;
                _answerValue = value;
                OnPropertyChanged();
            }
        }

        private FormSubmissionQuestionFieldMask _questionFieldMask;

        public FormSubmissionQuestionFieldMask QuestionFieldMask
        {
            get => _questionFieldMask;
            set
            {
                // Static object.Equals is null-safe on both sides and uses the type's own Equals
                // when it has one.
                if (Equals(_questionFieldMask, value))
                    return;
                _questionFieldMask = value;
                OnPropertyChanged();
            }
        }

        public NumericalSliderAnswerTypeCell()
        {
            try
            {
                // A failure here is only logged, which can leave the slider unset; later use of it
                // throws inside the handlers' try blocks and is logged there too.
                InitializeComponent();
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
                if (BindingContext is FormSubmissionQuestion question)
                {
                    // Binding moves the slider without user input, so that move is not written
                    // back as an answer, also when a recycled cell gets another question.
                    slider.ValueChanged -= SliderValueChanged;
                    Question = question;
                    AnswerValue = Question.FormSubmissionAnswer.AnswerValue;
                    QuestionFieldMask = Question.FormSubmissionQuestionFieldMask;
                    // An empty or null answer puts the slider at zero; a stored answer is parsed
                    // with the current culture, the same culture ToString uses when the answer is
                    // written.
                    if (!string.IsNullOrEmpty(AnswerValue))
                        slider.Value = double.Parse(AnswerValue);
                    else
                        slider.Value = double.Parse("0");
                    // Reattached only once the slider already holds the bound value, so later
                    // events come from the user.
                    slider.ValueChanged += SliderValueChanged;
                    isContextChanged = true;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        void SliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                // Binding a question sets this flag and is not seen here, so a ValueChanged that
                // arrives is the user's move.
                if (isContextChanged)
                {
                    // Math.Round rounds halves to even by default, so 2.5 gives "2" and 3.5 gives
                    // "4"; the answer text never has a fraction.
                    AnswerValue = Math.Round(e.NewValue).ToString();
                    // Also writes the rounded text into the bound question's answer, so the model
                    // holds it when this question is bound again.
                    if (BindingContext is FormSubmissionQuestion formSubmissionQuestion)
                        formSubmissionQuestion.FormSubmissionAnswer.AnswerValue = AnswerValue;
                }
                else
                {
                    // An event that arrives before any binding only sets the flag, so the move it
                    // reports is not saved.
                    isContextChanged = true;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
