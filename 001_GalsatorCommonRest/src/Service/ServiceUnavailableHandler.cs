using System;

namespace Galsator.Common.Rest.Service
{
    /// <summary>
    /// Calls the add-in's method when the service is unavailable (503); the server's message is not passed on.
    /// </summary>
    public class ServiceUnavailableHandler : IServiceUnavailableHandler
    {
        private readonly Action handler;

        public ServiceUnavailableHandler(Action handler) { this.handler = handler; }

        public void HandleServiceUnavailable() { handler(); }

        public void HandleServiceUnavailable(String message) { handler(); }
    }
}
