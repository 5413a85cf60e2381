/*
 * Base for question validators; IsValid returns validity and an error through out.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces
{
    public abstract class IValidator
    {
        public abstract bool IsValid(FormSubmissionQuestion question, out string error, FormSubmission formSubmission = null);
    }
}
