/*
 * Checks that a required form question has an answer, and reports "This field is required" when it
 * does not. FileUpload answers pass, questions not marked required pass, and a null question
 * passes. An Hours answer made only of "0" and empty parts between '|' separators counts as
 * unanswered.
 */
using System;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;

namespace BelraRo.Core.Validators
{
    public class RequiredValidator : IValidator
    {
        public RequiredValidator()
        { }

        public override bool IsValid(FormSubmissionQuestion question, out string error, FormSubmission formSubmission = null)
        {

            // FileUpload is accepted before the required check, so a required file upload never
            // fails here.
            if (question != null && question.FormSubmissionAnswer != null && !string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValueType) && question.FormSubmissionAnswer.AnswerValueType.Equals("FileUpload"))
            {
                error = "";
                return true;
            }

            // A required question with a null FormSubmissionAnswer counts as not answered.
            if (question != null && question.IsRequired)
            {
                // An empty AnswerValue also counts as not answered.
                if (question.FormSubmissionAnswer == null || string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue))
                {
                    error = "This field is required";
                    return false;
                }

                if ("Hours".Equals(question.FormSubmissionAnswer.AnswerValueType))
                {
                      // An Hours answer whose parts are all "0" or empty, with at least one
                      // "0", such as "0" or "0|0|", counts as not answered.
                      var hourParts = question.FormSubmissionAnswer.AnswerValue.Split('|');
                      if (Array.IndexOf(hourParts, "0") >= 0 && Array.TrueForAll(hourParts, a => a == "" || a == "0"))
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
