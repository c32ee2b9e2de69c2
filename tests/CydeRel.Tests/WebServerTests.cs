/*
 * Starts a real web server on a fixed local port for each test, serving the dist folder, and sends
 * GET requests to check static files, 404s for paths that fall outside the folder, and the CORS
 * header. xUnit creates a new instance for each test, so the constructor and Dispose start and
 * stop a fresh server and environment every time. The fixed port is why the class joins the
 * "Serial" collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace QuaneNix.Daemon.DesktopExecution.Tests
{
    [Collection("Serial")]
    public class WebServerTests : IDisposable
    {
        private const string Url = "http://127.0.0.1:18080/";

        /// <summary>
        /// Built first so its working directory is in place before the server is created in the
        /// constructor.
        /// </summary>
        private readonly TestEnvironment environment = new TestEnvironment();

        private readonly WebServer server;

        private readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        public WebServerTests()
        {
            // The secret file sits in Root, outside the served folder, so a request that reaches
            // it proves a path escape.
            File.WriteAllText(Path.Combine(environment.Root, "secret.txt"), "secret");
            File.WriteAllText(Path.Combine(environment.Root, @"C:\dist", "a b.txt"), "spaced");
            server = new WebServer(Url, Path.Combine(environment.Root, @"C:\dist"), ConfigurationHelper.WebServerFullNameIndexFileList,
                ConfigurationHelper.WebServerMimeTypeMapping, ConfigurationHelper.WebServerAllowedOriginUrlList);
            server.Start();
            // Start returns before the listener runs.
            Assert.True(Task.Run(() => RunningService.WaitFor(async () => (await client.GetAsync(Url + "missing")).StatusCode == HttpStatusCode.NotFound)).Result);
        }

        public void Dispose()
        {
            // Order matters: the client goes first, then the server stops and releases the port,
            // and the environment restores the working directory last.
            client.Dispose();
            server.Stop();
            server.Dispose();
            environment.Dispose();
        }

        private HttpResponseMessage Get(string path, string referer = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, Url + path);
            if (referer != null)
            {
                request.Headers.Referrer = new Uri(referer);
            }
            // Blocks on the response so the tests can stay synchronous; the five second client
            // timeout bounds each call.
            return client.SendAsync(request).Result;
        }

        [Fact]
        public void ServesIndexForRootAnd404ForMissingOrOutsideFiles()
        {
            // An empty path must map to an index file from the configured list.
            var index = Get("");
            Assert.Equal(HttpStatusCode.OK, index.StatusCode);
            Assert.Equal("text/html", index.Content.Headers.ContentType.MediaType);
            Assert.Equal("<html></html>", index.Content.ReadAsStringAsync().Result);

            // The %20 must be decoded to a space before the file is looked up.
            Assert.Equal("spaced", Get("a%20b.txt").Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.NotFound, Get("missing.html").StatusCode);

            // Tries an encoded ".." segment and an absolute file path; both must give 404 and must
            // not return the secret text.
            foreach (string outside in new[] { "%2e%2e/secret.txt", Path.Combine(environment.Root, "secret.txt") })
            {
                var escape = Get(outside);
                Assert.Equal(HttpStatusCode.NotFound, escape.StatusCode);
                Assert.NotEqual("secret", escape.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void SendsAllowOriginOnlyForAllowedReferer()
        {
            var allowed = Get("index.html", "http://localhost:4200/sales");
            // The allowed value is only the referer's scheme, host and port, without its path.
            Assert.Equal("http://localhost:4200", allowed.Headers.GetValues("Access-Control-Allow-Origin").Single());

            // "localhost:420" checks that a port which is only a prefix of an allowed one is not
            // matched.
            foreach (string referer in new[] { "http://evil.example/sales", "http://localhost:420/sales" })
            {
                Assert.False(Get("index.html", referer).Headers.Contains("Access-Control-Allow-Origin"), referer);
            }
        }
    }
}
