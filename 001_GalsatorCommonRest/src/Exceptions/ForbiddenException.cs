/*
 * Exception type whose only constructor passes its message to Exception.
 */
using System;

namespace Galsator.Common.Rest.Exceptions
{
    public class ForbiddenException : Exception
    {
        public ForbiddenException(String message) : base(message)
        {

        }
    }
}
