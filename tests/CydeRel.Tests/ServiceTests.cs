using QuaneNix.Controller.POSMain;
using QuaneNix.Core.Interface;
using QuaneNix.SignalRHub.Base;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace QuaneNix.Daemon.DesktopExecution.Tests
{
    [Collection("Serial")]
    public class ServiceTests
    {
        private const string LifeCycleLog = @"C:\QuaneNix\Logs\QuaneNix_LifeCycleLog.txt";

        [Fact]
        public async Task ServiceStartsServesAndStopsReleasingItsPorts()
        {
            using (var environment = new TestEnvironment())
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                using (new RunningService())
                {
                    Assert.True(await RunningService.WaitFor(async () => (await client.GetStringAsync("http://127.0.0.1:8080/")) == "<html></html>"));
                    Assert.True(await RunningService.WaitFor(async () => (await client.PostAsync("http://127.0.0.1:8091/Main/POSApplicationStarting/TPV-1", new StringContent(""))).IsSuccessStatusCode));
                    // The hubs allow credentials, so only the front end's origin gets the CORS header.
                    foreach (var origin in new[] { "http://127.0.0.1:8080", "http://evil.example" })
                    {
                        var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:8092/signalr/pssHub/negotiate") { Content = new StringContent("") };
                        request.Headers.Add("Origin", origin);
                        var negotiate = await client.SendAsync(request);
                        Assert.Contains("connectionId", await negotiate.Content.ReadAsStringAsync());
                        Assert.Equal(origin == "http://127.0.0.1:8080", negotiate.Headers.Contains("Access-Control-Allow-Origin"));
                    }
                }

                var lifeCycle = environment.Read(LifeCycleLog);
                var messages = new[] { "Application Starting", "Application Started", "Application Stopping", "Application Stopped" };
                Assert.Equal(messages.OrderBy(lifeCycle.IndexOf), messages.Where(lifeCycle.Contains));
                Assert.True(await RunningService.WaitFor(() => Task.FromResult(environment.Read("MonitorLogElements.jsonl").Contains("\"origin\":\"OnStopping\""))));
                Assert.Contains("\"origin\":\"OnStarting\"", environment.Read("MonitorLogElements.jsonl"));
                foreach (var port in new[] { 8080, 8091, 8092 })
                {
                    var listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    listener.Stop();
                }
            }
        }

        [Fact]
        public void StartFailsWithoutCrashingWhenTheWebApiPortIsTaken()
        {
            using (var environment = new TestEnvironment())
            {
                var listener = new TcpListener(IPAddress.Loopback, 8091);
                listener.Start();
                try
                {
                    Assert.ThrowsAny<Exception>(() => new RunningService());
                }
                finally
                {
                    listener.Stop();
                }
                Assert.Contains("Error crítico arrancando la aplicación", environment.Read(@"C:\QuaneNix\Logs\QuaneNix_DefaultLog.txt"));
            }
        }

        [Fact]
        public async Task WebApiHandsTheIdentityToTheMainControllerWithCamelCaseJsonAndCors()
        {
            using (new TestEnvironment())
            using (new RunningService())
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                Assert.True(await RunningService.WaitFor(async () => (await client.PostAsync("http://127.0.0.1:8091/Main/POSApplicationStarting/TPV-WEBAPI", new StringContent(""))).IsSuccessStatusCode));
                var mainController = (POSMainController)POSMainController.InstanceByEnvironment(LanbetroEnvironmentType.Standard, null);
                Assert.Equal("TPV-WEBAPI", mainController.Identity);

                var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:8091/Main/Missing/1");
                request.Headers.Add("Origin", "http://localhost:4200");
                var response = await client.SendAsync(request);
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.StartsWith("{\"message\":", await response.Content.ReadAsStringAsync());
                Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());

                var preflight = new HttpRequestMessage(HttpMethod.Options, "http://127.0.0.1:8091/Main/POSApplicationStarting/1");
                preflight.Headers.Add("Origin", "http://localhost:4200");
                preflight.Headers.Add("Access-Control-Request-Method", "POST");
                preflight.Headers.Add("Access-Control-Request-Headers", "content-type");
                response = await client.SendAsync(preflight);
                Assert.Equal("GET, POST, PUT", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
                Assert.Equal("content-type", response.Headers.GetValues("Access-Control-Allow-Headers").Single());
            }
        }

        [Fact]
        public async Task EveryHubAcceptsAConnectionThatStopsPaused()
        {
            using (new TestEnvironment())
            using (new RunningService())
            {
                await Task.Run(async () =>
                {
                    foreach (var hub in new[] { "customerDisplayHub", "paymentTerminalHub", "printingHub", "pssHub", "posMainHub" })
                    {
                        using (var connection = new HubClientConnection("http://127.0.0.1:8092/signalr/", hub))
                        {
                            // Under Mono the host's first WebSocket upgrade can outlast the handshake
                            // timeout, so a start is tried again until it runs.
                            Assert.True(await RunningService.WaitFor(async () =>
                            {
                                await connection.Start();
                                return connection.GetCurrentState() == HubClientConnectionStatus.Running;
                            }), hub);
                            await connection.Stop();
                            Assert.Equal(HubClientConnectionStatus.Paused, connection.GetCurrentState());
                        }
                    }
                });
            }

            await Assert.ThrowsAsync<QuaneNix.SignalRHub.Base.ValidationException>(() => new HubClientConnection(" ", "posMainHub").Start());
        }
    }
}
