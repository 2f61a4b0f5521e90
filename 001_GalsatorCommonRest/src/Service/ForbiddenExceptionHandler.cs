using System;

namespace Galsator.Common.Rest.Service
{
    /// <summary>
    /// Calls the add-in's method when a call is forbidden (403); the server's message is not passed on.
    /// </summary>
    public class ForbiddenExceptionHandler : IForbiddenExceptionHandler
    {
        private readonly Action handler;

        public ForbiddenExceptionHandler(Action handler) { this.handler = handler; }

        public void HandleForbiddenException() { handler(); }

        public void HandleForbiddenException(String message) { handler(); }
    }
}
