using System;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;

namespace BelraRo.Core.Validators
{
    /// <summary>
    /// Checks only that required answers are present; subclasses call it first.
    /// </summary>
    public class RequiredValidator : IValidator
    {
        public RequiredValidator()
        { }

        public override bool IsValid(FormSubmissionQuestion question, out string error, FormSubmission formSubmission = null)
        {

            // File uploads always pass here; their count is checked by MinMaxValidator.
            if (question != null && question.FormSubmissionAnswer != null && !string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValueType) && question.FormSubmissionAnswer.AnswerValueType.Equals("FileUpload"))
            {
                error = "";
                return true;
            }

            // A required question with a null FormSubmissionAnswer throws a NullReferenceException
            // here.
            if (question.IsRequired)
            {
                if (string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue))
                {
                    error = "This field is required";
                    return false;
                }

                if (question.FormSubmissionAnswer.AnswerValueType.Equals("Hours"))
                {
                      // An Hours answer of "0", or any value holding "0|0", counts as not
                      // answered.
                      if (question.FormSubmissionAnswer.AnswerValue == "0" || question.FormSubmissionAnswer.AnswerValue.Contains("0|0") || string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue) || question.FormSubmissionAnswer.AnswerValue == "")
                       {
                           error = "This field is required";
                           return false;
                       }

                }
             
            }
            error = "";
            return true;
        }
    }
}
