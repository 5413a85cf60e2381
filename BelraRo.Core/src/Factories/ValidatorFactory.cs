using System;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using BelraRo.Core.Validators;

namespace BelraRo.Core.Factories
{
    public class ValidatorFactory
    {
        /// <summary>
        /// A field mask gives a min/max check (which includes the required check), a required
        /// question a required check; other questions need none and get null.
        /// </summary>
        public IValidator GetValidator(FormSubmissionQuestion question, FormSubmission formSubmission)
        {
            var mask = question.FormSubmissionQuestionFieldMask;
            if (mask != null)
            {
                return new MinMaxValidator(Convert.ToInt32(mask.Min), Convert.ToInt32(mask.Max));
            }
            return question.IsRequired ? new RequiredValidator() : null;
        }
    }
}
