using System;

namespace Galsator.Common.Rest.Service
{
    /// <summary>
    /// Calls the add-in's method when a call fails authentication (401, 407); the server's message is not passed on.
    /// </summary>
    public class AuthenticationFailureHandler : IAuthenticationFailureHandler
    {
        private readonly Action handler;

        public AuthenticationFailureHandler(Action handler) { this.handler = handler; }

        public void HandleAuthenticationFailure() { handler(); }

        public void HandleAuthenticationFailure(String message) { handler(); }
    }
}
