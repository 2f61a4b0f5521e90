using Galsator.Rest.Proxy.Authenticator;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;

namespace Galsator.Common.Rest.Client
{
    /// <summary>
    /// Sends requests to the REST API through RestSharp and converts bodies to and from JSON.
    /// Bodies are written with camelCase property names.
    /// </summary>
    public class ApiClient
    {
        private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        /// <summary>
        /// The bearer token is added by APIOAuth2Authenticator. The proxy is set only when
        /// proxyParams holds a "host" (with optional "port", "username" and "password").
        /// </summary>
        public ApiClient(string token, string userAgent, string url, Dictionary<string, string> proxyParams)
        {
            BasePath = url.TrimEnd('/');
            RestClient = new RestClient(url);
            RestClient.UserAgent = userAgent;
            RestClient.Authenticator = new APIOAuth2Authenticator(token);
            if (proxyParams != null && proxyParams.TryGetValue("host", out var host) && !String.IsNullOrEmpty(host))
            {
                proxyParams.TryGetValue("port", out var port);
                proxyParams.TryGetValue("username", out var username);
                proxyParams.TryGetValue("password", out var password);
                var proxy = new WebProxy(String.IsNullOrEmpty(port) ? host : host + ":" + port);
                if (!String.IsNullOrEmpty(username))
                {
                    proxy.Credentials = new NetworkCredential(username, password);
                }
                RestClient.Proxy = proxy;
            }
        }

        public string BasePath { get; private set; }

        public RestClient RestClient { get; private set; }

        /// <summary>
        /// Query parameters go into the URL and a null value is left out. The body is sent as JSON
        /// when it is not empty. authSettings is not read: every call carries the bearer token.
        /// </summary>
        public object CallApi(string path, Method method, Dictionary<string, string> queryParams, string postBody,
            Dictionary<string, string> headerParams, Dictionary<string, string> formParams,
            Dictionary<string, FileParameter> fileParams, string[] authSettings)
        {
            var request = new RestRequest(path, method);
            foreach (var param in queryParams)
            {
                if (param.Value != null)
                {
                    request.AddParameter(param.Key, param.Value, ParameterType.QueryString);
                }
            }
            foreach (var param in headerParams)
            {
                request.AddHeader(param.Key, param.Value);
            }
            foreach (var param in formParams)
            {
                request.AddParameter(param.Key, param.Value, ParameterType.GetOrPost);
            }
            foreach (var param in fileParams)
            {
                request.Files.Add(param.Value);
            }
            if (!String.IsNullOrEmpty(postBody))
            {
                request.AddParameter("application/json", postBody, ParameterType.RequestBody);
            }
            return RestClient.Execute(request);
        }

        public string Serialize(object obj)
        {
            return obj != null ? JsonConvert.SerializeObject(obj, serializerSettings) : null;
        }

        /// <summary>
        /// A string is returned as the raw content (the summaries are HTML); anything else is read
        /// from JSON, and an empty body gives null.
        /// </summary>
        public object Deserialize(string content, Type type, IList<Parameter> headers = null)
        {
            if (type == typeof(string))
            {
                return content;
            }
            return JsonConvert.DeserializeObject(content, type);
        }
    }
}
