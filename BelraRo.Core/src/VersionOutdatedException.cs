/*
 * Exception telling the user to update an outdated app. Message always returns the same fixed
 * text, even when a message is passed in.
 */
using System;
namespace BelraRo.Core
{
    public class VersionOutdatedException : Exception
    {
        public VersionOutdatedException() : base()
        {
        }

        public VersionOutdatedException(string message) : base(message)
        {
        }

        public override string Message => "You must update your app from the app store in order to continue! You will be redirected here after closing this app.";
        
	}
}
