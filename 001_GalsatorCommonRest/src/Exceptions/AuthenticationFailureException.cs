/*
 * Serializable exception whose only constructor passes a message to Exception.
 */
using System;

namespace Galsator.Common.Rest.Exceptions
{
    [Serializable()]
    public class AuthenticationFailureException : Exception
    {
        public AuthenticationFailureException(String message) : base(message)
        {

        }
    }
}
