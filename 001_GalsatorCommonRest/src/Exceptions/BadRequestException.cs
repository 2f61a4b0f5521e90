/*
 * Exception type whose only constructor passes its message to Exception.
 */
using System;

namespace Galsator.Common.Rest.Exceptions
{
    public class BadRequestException : Exception
    {
        public BadRequestException(String message): base(message)
        {

        }
    }
}
