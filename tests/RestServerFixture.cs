using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Galsator.Common.Rest.Service;
using Newtonsoft.Json.Linq;
using OfficeServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The back-office stand-in, started in-process on a free loopback port for one test class.
    /// </summary>
    public class RestServerFixture : IDisposable
    {
        public readonly BackOfficeServer Server = new BackOfficeServer();
        public readonly string Url;
        /// <summary>
        /// The statuses whose handler the library called, in order.
        /// </summary>
        public readonly List<int> Errors = new List<int>();

        public RestServerFixture()
        {
            var port = FreePort();
            Server.Start(port);
            Url = "http://127.0.0.1:" + port + "/outlook-office/v1/~DBAlias";
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public string SignIn(string password = "Passw0rd!")
        {
            using (var web = new WebClient())
            {
                var form = new NameValueCollection { { "grant_type", "password" }, { "username", "jsmith" }, { "password", password } };
                return (string)JObject.Parse(Encoding.UTF8.GetString(web.UploadValues(Url + "/oauth/token", form)))["access_token"];
            }
        }

        /// <summary>
        /// Initialises the service as the add-in does, with handlers that note the status they stand for.
        /// </summary>
        public IOfficeService Connect(string token, string url = null)
        {
            Errors.Clear();
            OfficeServiceImpl.Init(token, url ?? Url, null, "galsator-outlook",
                new ServiceUnavailableHandler(() => Errors.Add(503)),
                new AuthenticationFailureHandler(() => Errors.Add(401)),
                new MethodNotAllowedHandler(() => Errors.Add(405)),
                new ForbiddenExceptionHandler(() => Errors.Add(403)),
                new NotFoundExceptionHandler(() => Errors.Add(404)),
                new BadRequestExceptionHandler(() => Errors.Add(400)));
            return OfficeServiceImpl.GetInstance();
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    /// <summary>
    /// Each test gets a signed-in service over the class's own server.
    /// </summary>
    public abstract class RestTests : IClassFixture<RestServerFixture>
    {
        protected readonly RestServerFixture Fixture;
        protected readonly IOfficeService Service;

        protected RestTests(RestServerFixture fixture)
        {
            Fixture = fixture;
            Service = fixture.Connect(fixture.SignIn());
        }

        protected static string Text(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
