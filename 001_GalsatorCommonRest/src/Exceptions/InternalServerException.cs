/*
 * Exception type whose only constructor passes its message to Exception.
 */
using System;

namespace Galsator.Common.Rest.Exceptions
{
    public class InternalServerException : Exception
    {
        public InternalServerException(String message) : base(message)
        {

        }
    }
}
