/*
 * Serializable exception whose only constructor passes a message to Exception.
 */
using System;

namespace Galsator.Common.Rest.Exceptions
{
    [Serializable()]
    public class ServiceNotAvailableException : Exception
    {

        public ServiceNotAvailableException(String message) : base(message)
        {

        }
    }
}
