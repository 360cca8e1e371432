using System;

namespace CybeFen.Exceptions
{
    public class UnableToDetectTheSendingAccountException : Exception
    {
        public UnableToDetectTheSendingAccountException()
            : base("Unable to detect the sending account of the message.")
        {
        }
    }
}
