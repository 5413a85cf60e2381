/*
 * Exception for an unauthorized user. It has a default message and accepts a custom one.
 */
using System;
namespace BelraRo.Core
{
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException() : this("User is not authorized")
        {
        }

        public UnauthorizedException(string message) : base(message)
        {
        }
    }
}
