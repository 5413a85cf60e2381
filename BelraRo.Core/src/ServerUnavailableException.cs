/*
 * Exception for an unreachable server. Its Message always returns the same fixed text.
 */
using System;

namespace BelraRo.Core
{
    public class ServerUnavailableException : Exception
    {
        public override string Message
        {
            get
            { return "Unable to connect to server at this time."; }
        }

        public ServerUnavailableException()
        {
        }
    }
}
