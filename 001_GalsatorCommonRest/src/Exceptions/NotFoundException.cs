/*
 * Exception type whose only constructor passes its message to Exception.
 */
using System;

namespace Galsator.Common.Rest.Exceptions
{
    public class NotFoundException : Exception
    {
        public NotFoundException(String message) : base(message)
        {

        }
    }
}
