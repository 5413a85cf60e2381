/*
 * Exception for a reassigned form that does not exist for the new user. Message always returns the
 * same fixed text.
 */
using System;
namespace BelraRo.Core.Utilities
{
    public class FormNotAssignedException : Exception
    {
        public override string Message
        {
            get
            {
                return "The form being reassigned does not exist to the new user!";
            }
        }

        public FormNotAssignedException()
        {
        }
    }
}
