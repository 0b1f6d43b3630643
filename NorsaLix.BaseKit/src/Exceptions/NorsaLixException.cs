/*
 * An exception that carries an Error. The two message constructors keep the Unknown default. The
 * Error constructor stores the given value and uses its description as the message.
 */
using System;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Exceptions
{
    public class NorsaLixException : Exception
    {
        public Error Error
        {
            get { return error; }
            private set { error = value; }
        }

        private Error error = ErrorTypes.Unknown;

        public NorsaLixException(string message) : base(message)
        {

        }
        public NorsaLixException(string message, Exception innerException) : base(message, innerException)
        {

        }
        public NorsaLixException(Error error) : base(error.ErrorDescription)
        {
            Error = error;
        }
    }
}
