using System;

namespace Galsator.Common.Rest.Service
{
    /// <summary>
    /// Calls the add-in's method when a request is refused as bad (400); the server's message is not passed on.
    /// </summary>
    public class BadRequestExceptionHandler : IBadRequestExceptionHandler
    {
        private readonly Action handler;

        public BadRequestExceptionHandler(Action handler) { this.handler = handler; }

        public void handleBadRequestException() { handler(); }

        public void handleBadRequestException(String message) { handler(); }
    }
}
