using System;

namespace Galsator.Common.Rest.Service
{
    /// <summary>
    /// Calls the add-in's method when a method is not allowed (405); the server's message is not passed on.
    /// </summary>
    public class MethodNotAllowedHandler : IMethodNotAllowedHandler
    {
        private readonly Action handler;

        public MethodNotAllowedHandler(Action handler) { this.handler = handler; }

        public void HandleMethodNotAllowed() { handler(); }

        public void HandleMethodNotAllowed(String message) { handler(); }
    }
}
