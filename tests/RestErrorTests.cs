/*
 * Sends each error status the service can meet and checks that the call returns its empty value
 * ("", null, false or an empty list) rather than throwing. Fixture.Errors records in order the
 * statuses that reached the handler. The first two tests use the fixture's server and seeded
 * records. The third starts its own HttpListener that answers from a fixed queue, so the number
 * and order of requests must match that queue.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Galsator.Common.Rest.Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Library job J17: each error status reaches its handler, and the call returns its empty value.
    /// </summary>
    public class RestErrorTests : RestTests
    {
        public RestErrorTests(RestServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ReportsBadRequestNotFoundForbiddenAndMethodNotAllowed()
        {
            // A folder without a name gives the first 400 and CreateFolder returns "". Rejecting
            // with empty comments gives the second 400, and the missing folder gives 404 and null.
            Assert.Equal("", Service.CreateFolder(new FolderObject { ParentId = "FD-M1" }));
            Service.RejectInvoice(Service.GetFilteredInvoices(Service.GetInvoiceFilters()[0], 1, 1)[0], new RejectionComments());
            Assert.Null(Service.GetFolder("FD-none"));
            var lockedByOther = Service.GetFile("D-M2-1");
            Assert.Equal("mjones", lockedByOther.CheckedOutBy);
            // The file is checked out by another user, so both CheckOut and DeleteFile give 403,
            // and the last assertion shows the check-out is unchanged. A blank Task then gives
            // 405.
            Service.CheckOut(lockedByOther);
            Service.DeleteFile(lockedByOther);
            Service.DeleteTask(new Task());
            Assert.Equal(new[] { 400, 400, 404, 403, 403, 405 }, Fixture.Errors);
            Assert.Equal("mjones", Service.GetFile("D-M2-1").CheckedOutBy);
        }

        [Fact]
        public void ReportsAMissingOrForgedToken()
        {
            // A wrong sign-in throws WebException and adds nothing to Errors. A forged token still
            // connects, but each data call gets 401 and returns null or an empty list.
            Assert.ThrowsAny<WebException>(() => Fixture.SignIn("wrong"));
            var service = Fixture.Connect("forged-token");
            Assert.True(service.canConnect());
            Assert.Null(service.GetSettings());
            Assert.Empty(service.GetMatterTypes());
            Assert.Equal(new[] { 401, 401 }, Fixture.Errors);
        }

        [Fact]
        public void ReportsAnUnavailableServiceAProxyThatRejectsTheCredentialsAndAConflict()
        {
            var port = RestServerFixture.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Responses are dequeued in arrival order. The callback re-arms BeginGetContext only
            // while answers remain, so the listener serves exactly four requests.
            var answers = new Queue<(int, string)>(new[] { (503, "{\"message\":\"The back office is down for maintenance\"}"), (407, "<html><body>Proxy authentication required</body></html>"), (409, "{\"message\":\"The appointment was changed by another user\"}"), (422, "{\"message\":\"Unprocessable\"}") });
            AsyncCallback answer = null;
            answer = result =>
            {
                var context = listener.EndGetContext(result);
                var (status, text) = answers.Dequeue();
                var body = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                if (answers.Count > 0)
                {
                    listener.BeginGetContext(answer, null);
                }
            };
            listener.BeginGetContext(answer, null);
            var service = Fixture.Connect(Fixture.SignIn(), "http://127.0.0.1:" + port + "/outlook-office/v1/~DBAlias");
            // The first GetSettings meets 503 and the second meets the proxy's 407, which Errors
            // records as 401. The 409 makes DeleteAppointment return false and the 422 makes
            // GetAppointment return null, and neither adds to Errors.
            Assert.Null(service.GetSettings());
            Assert.Null(service.GetSettings());
            Assert.False(service.DeleteAppointment(new Appointment { Id = "A1" }));
            Assert.Null(service.GetAppointment("A1"));
            Assert.Equal(new[] { 503, 401 }, Fixture.Errors);
            listener.Close();
        }
    }
}
