/*
 * Exercises ServiceResult.PostData and GetData, which flatten JSON into string pairs, and the
 * timed downloads of ExtendedWebClient, against a local HTTP server. The nested Server picks a
 * free loopback port and serves a fixed body after a set delay, answering 404 for any path but the
 * root. Each test disposes its servers through using, so their listeners close. Timeout tests pair
 * a 1000 ms delay with a 10000 ms limit, which succeeds, and a 200 ms limit, which runs out first.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace JsonServiceParser.Tests
{
    public class ServiceResultTests
    {
        /// <summary>
        /// The pairs sit under app.result.data and mix a string, a number, an array, a null and an
        /// array holding only null, so one body covers each kind of value the flattening turns into
        /// text.
        /// </summary>
        private const string DataJson = "{\"app\":{\"result\":{\"data\":{\"name\":\"Ann\",\"age\":30,\"tags\":[\"a\",\"b\",\"c\"],\"note\":null,\"gaps\":[null]}}}}";
        private const string PlainJson = "{\"status\":\"ok\",\"count\":2,\"note\":null}";

        [Fact]
        public void PostData_FlattensDataAndJoinsArrays()
        {
            IDictionary<string, string> result = ServiceResult.PostData(DataJson);

            Assert.Equal(5, result.Count);
            Assert.Equal("Ann", result["name"]);
            Assert.Equal("30", result["age"]);
            // Array items are expected joined with "##", and both a null and an array of only null
            // are expected as empty strings.
            Assert.Equal("a##b##c", result["tags"]);
            Assert.Equal("", result["note"]);
            Assert.Equal("", result["gaps"]);
        }

        [Fact]
        public void PostData_TakesErrorOverData_AndTopLevelEntriesWithoutApp()
        {
            IDictionary<string, string> error = ServiceResult.PostData(
                "{\"app\":{\"result\":{\"data\":{\"name\":\"Ann\"},\"error\":{\"code\":404,\"text\":\"not found\"}}}}");
            IDictionary<string, string> plain = ServiceResult.PostData(PlainJson);

            // When result holds both data and error, only the error's pairs are expected; a body
            // without app is expected to flatten its top-level pairs directly.
            Assert.Equal(new Dictionary<string, string> { { "code", "404" }, { "text", "not found" } }, error);
            Assert.Equal(new Dictionary<string, string> { { "status", "ok" }, { "count", "2" }, { "note", "" } }, plain);
        }

        [Fact]
        public void GetData_ReadsServedJson_AndGivesMessageForFailingUrl()
        {
            using (Server server = new Server(DataJson, 0))
            using (Server plain = new Server(PlainJson, 0))
            {
                Assert.Equal("a##b##c", ServiceResult.GetData(server.Url)["tags"]);
                Assert.Equal("", ServiceResult.GetData(plain.Url)["note"]);

                // Server answers 404 for this path, and the call is expected to return exactly one
                // "message" entry naming 404 rather than throw.
                IDictionary<string, string> failed = ServiceResult.GetData(server.Url + "missing");
                Assert.Contains("404", Assert.Single(failed, pair => pair.Key == "message").Value);
            }
        }

        [Fact]
        public void GetData_WithTimeout_ReadsServedJson_AndGivesMessageWhenSlower()
        {
            using (Server server = new Server(DataJson, 1000))
            using (Server plain = new Server(PlainJson, 0))
            {
                Assert.Equal("Ann", ServiceResult.GetData(server.Url, 10000)["name"]);
                Assert.Equal("", ServiceResult.GetData(plain.Url, 10000)["note"]);

                // The 200 ms limit is far below the server's 1000 ms delay, so this request is
                // expected to time out.
                IDictionary<string, string> slow = ServiceResult.GetData(server.Url, 200);
                Assert.Contains("timed out", Assert.Single(slow, pair => pair.Key == "message").Value);
            }
        }

        [Fact]
        public void ExtendedWebClient_DownloadsBody_AndThrowsWhenSlower()
        {
            using (Server server = new Server(DataJson, 1000))
            {
                Uri address = new Uri(server.Url);
                Assert.Equal(DataJson, new ExtendedWebClient(address, 10000).DownloadString(address));
                // The same 1000 ms delay makes the 200 ms client throw WebException, while the
                // 10000 ms client returns the body unchanged.
                Assert.Throws<WebException>(() => new ExtendedWebClient(address, 200).DownloadString(address));
            }
        }

        /// <summary>
        /// Serves the body at / (any other path is 404) on 127.0.0.1, after the given delay in milliseconds.
        /// </summary>
        private sealed class Server : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly string Url;

            public Server(string body, int delay)
            {
                // Port 0 lets the system choose a free port; the probe is stopped so that
                // HttpListener can claim that port.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        try
                        {
                            HttpListenerContext context = await listener.GetContextAsync();
                            // Each request waits out the delay before its reply, and the loop
                            // takes the next request only afterwards, so requests are served one
                            // at a time.
                            await Task.Delay(delay);
                            context.Response.StatusCode = context.Request.Url.AbsolutePath == "/" ? 200 : 404;
                            byte[] bytes = Encoding.UTF8.GetBytes(body);
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            context.Response.Close();
                        }
                        catch (Exception)
                        {
                            //The listener was closed, or the client gave up waiting.
                        }
                    }
                });
            }

            public void Dispose()
            {
                // Closing the listener makes IsListening false, which ends the serving loop.
                listener.Close();
            }
        }
    }
}
