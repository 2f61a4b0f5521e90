using Galsator.Common.Rest.Exceptions;
using System;

namespace Galsator.Common.Rest.Service
{
    /// <summary>
    /// Callback for calls made while the service is unavailable.
    /// </summary>
    public interface IServiceUnavailableHandler
    {
        void HandleServiceUnavailable();

        void HandleServiceUnavailable(String message);

    }
}
