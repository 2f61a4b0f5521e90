using System;

namespace Galsator.Common.Rest.Service
{
    /// <summary>
    /// Calls the add-in's method when a resource is not found (404); the server's message is not passed on.
    /// </summary>
    public class NotFoundExceptionHandler : INotFoundHandler
    {
        private readonly Action handler;

        public NotFoundExceptionHandler(Action handler) { this.handler = handler; }

        public void handleNotFoundException() { handler(); }

        public void handleNotFoundException(String message) { handler(); }
    }
}
