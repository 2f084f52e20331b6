/*
 * Runs JSON and plain REST clients against a local HttpListener that answers by the end of the
 * path: echo returns the query string and fixed fields, fail a 500 with an error body, store true,
 * busy a 503, and anything else an empty 404. The constructor starts the listener on a free port,
 * a background thread serves one request at a time, and Dispose closes it. The serving thread
 * keeps each request body in a field the test reads afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using TELTANOR.Components.Rest;
using Xunit;

namespace TELTANOR.Tests.Foundation
{
    public class RestTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string baseUrl;
        string lastBody;

        public RestTests()
        {
            int port = ExchangeConnector.ConnectorServers.FreePort();
            baseUrl = "http://127.0.0.1:" + port + "/api/";
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener in Dispose makes GetContext throw, which ends this thread.
                try { context = listener.GetContext(); } catch { return; }
                // Written on the serving thread and read by the test once the client's task has
                // completed.
                lastBody = new StreamReader(context.Request.InputStream).ReadToEnd();
                string path = context.Request.Url.AbsolutePath, reply;
                if (path.EndsWith("/echo"))
                    reply = "{\"query\":\"" + context.Request.Url.Query + "\",\"version\":\"1.2.3\",\"kind\":\"Tuesday\"}";
                else if (path.EndsWith("/fail"))
                {
                    context.Response.StatusCode = 500;
                    // The test expects the client to turn this body into an ArgumentException with
                    // the message "bad argument".
                    reply = "{\"message\":\"An error has occurred.\",\"exceptionMessage\":\"bad argument\",\"exceptionType\":\"System.ArgumentException\",\"stackTrace\":\"   at Server.Method()\"}";
                }
                else if (path.EndsWith("/store"))
                    reply = "true";
                else if (path.EndsWith("/busy"))
                {
                    context.Response.StatusCode = 503;
                    reply = "busy";
                }
                else
                {
                    context.Response.StatusCode = 404;
                    reply = "";
                }
                byte[] data = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        public class Echo
        {
            public string Query { get; set; }
            public Version Version { get; set; }
            public DayOfWeek? Kind { get; set; }
        }

        [Fact]
        public void JsonClientGetsWithQueryPostsObjectAndMapsErrors()
        {
            using (var client = new JsonRestClient(baseUrl))
            {
                // Skip is null and is left out of the query, and the space in "a b" is escaped,
                // giving "?Name=a%20b&Count=2".
                var echo = client.Get<Echo>("echo", new { Name = "a b", Skip = (string)null, Count = 2 }).Result;
                Assert.Equal("?Name=a%20b&Count=2", echo.Query);
                Assert.Equal(new Version(1, 2, 3), echo.Version);
                Assert.Equal(DayOfWeek.Tuesday, echo.Kind);

                Assert.True(client.Post<bool>("store", new { Name = "x", Day = DayOfWeek.Monday }).Result);
                // The posted object arrives with camel-case names and the enum as its name, not
                // its number.
                Assert.Equal("{\"name\":\"x\",\"day\":\"Monday\"}", lastBody);

                // A 404 gives null instead of an exception.
                Assert.Null(client.Get<Echo>("missing").Result);

                var error = Assert.Throws<AggregateException>(() => client.Get<Echo>("fail").Result).InnerException;
                Assert.IsType<ArgumentException>(error);
                Assert.Equal("bad argument", error.Message);
            }
        }

        [Fact]
        public void StreamAndDeleteRaiseTheServersRefusal()
        {
            using (var client = new RestClient(baseUrl))
            {
                // A 503 surfaces as HttpRequestException, wrapped in the task's AggregateException
                // by Result.
                Assert.IsType<System.Net.Http.HttpRequestException>(Assert.Throws<AggregateException>(() => client.GetStream("busy").Result).InnerException);
                Assert.IsType<System.Net.Http.HttpRequestException>(Assert.Throws<AggregateException>(() => client.Delete("busy").Result).InnerException);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
