/*
 * RestSharp authenticator that adds a bearer Authorization header, built from a token fixed at
 * construction, to outgoing requests.
 */
using RestSharp;
using RestSharp.Authenticators;
using System;

namespace Galsator.Rest.Proxy.Authenticator
{
    class APIOAuth2Authenticator : IAuthenticator
    {
        public APIOAuth2Authenticator(string accessToken) { AccessToken = accessToken; }

        public string AccessToken { get; }

        public void Authenticate(IRestClient client, IRestRequest request)
        {
            // No header is added for a blank token, or when the lowercased resource has "ping"
            // past its first character, e.g. "api/ping" (index 4).
            if (request.Resource.ToLower().IndexOf("ping") <= 0 && !String.IsNullOrWhiteSpace(AccessToken))
            {
                request.AddHeader("Authorization", String.Format("Bearer {0}", AccessToken));
            }
        }
    }   
}
