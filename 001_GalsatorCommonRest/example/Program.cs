/*
 * Signs in with an OAuth2 password grant, then passes the access token and server URL to
 * OfficeServiceImpl together with six handlers, each of which prints one line to the console. It
 * then fetches the service instance and walks three levels: matter types, each type's filters, and
 * the matters each filter returns, indented by level. Exit code 1 means too few arguments and 0
 * means the walk finished.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Galsator.Common.Rest.Service;
using Newtonsoft.Json.Linq;

namespace RestExample
{
    /// <summary>
    /// Signs in to the server at the given URL, then lists the matter types, their filters and the first page of each filter.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Only the first three arguments are read, and any extra ones are ignored.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: RestExample.exe URL USER PASSWORD");
                return 1;
            }
            string token;
            using (var web = new WebClient())
            {
                var form = new NameValueCollection { { "grant_type", "password" }, { "username", args[1] }, { "password", args[2] } };
                // The form is posted to the URL plus "/oauth/token". UploadValues throws a
                // WebException on an error status, and a reply without access_token leaves token
                // null.
                token = (string)JObject.Parse(Encoding.UTF8.GetString(web.UploadValues(args[0] + "/oauth/token", form)))["access_token"];
            }
            OfficeServiceImpl.Init(token, args[0], null, "galsator-outlook",
                new ServiceUnavailableHandler(() => Console.WriteLine("The service is unavailable")),
                new AuthenticationFailureHandler(() => Console.WriteLine("Sign-in failed")),
                new MethodNotAllowedHandler(() => Console.WriteLine("Not allowed")),
                new ForbiddenExceptionHandler(() => Console.WriteLine("Forbidden")),
                new NotFoundExceptionHandler(() => Console.WriteLine("Not found")),
                new BadRequestExceptionHandler(() => Console.WriteLine("Bad request")));
            var service = OfficeServiceImpl.GetInstance();
            // The null-conditional gives null when GetSettings returns null, and string
            // concatenation prints that as empty text.
            Console.WriteLine("Connected: " + service.canConnect() + ", system: " + service.GetSettings()?.SystemName);
            foreach (var type in service.GetMatterTypes())
            {
                Console.WriteLine("Matter type " + type.Id + ": " + type.Name);
                foreach (var filter in service.GetMatterFilters(type))
                {
                    Console.WriteLine("  Filter " + filter.Id + ": " + filter.Name);
                    foreach (var matter in service.GetFilteredMatters(type, filter, 1, 10))
                    {
                        Console.WriteLine("    " + matter.Id + "  " + matter.Name);
                    }
                }
            }
            return 0;
        }
    }
}
