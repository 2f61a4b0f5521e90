/*
 * Serializable exception whose only constructor passes a message to Exception.
 */
using System;

namespace Galsator.Common.Rest.Exceptions
{
    [Serializable()]
    public class MethodNotAllowedException : Exception
    {
        public MethodNotAllowedException(String message) : base(message)
        {

        }
    }
}
