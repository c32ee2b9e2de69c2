using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using QuaneNix.Controller.POSMain;
using QuaneNix.Controller.ProyectCert.PSS;
using QuaneNix.Controller.PSS;
using QuaneNix.Core.Interface;
using QuaneNix.SignalRHub.Base;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace QuaneNix.Daemon.DesktopExecution.Tests
{
    [Collection("Serial")]
    public class ControllerTests
    {
        private const string AutomaticSaleLog = @"C:\QuaneNix\Logs\QuaneNix_AutomaticSalesForSupplies.txt";

        private const string Settings = "{\"Identity\":\"TPV-TEST\"}";

        [Fact]
        public async Task ServiceInitializesBothPSSControllersWhenThePOSForcesAutomaticSale()
        {
            var fdc = new TcpListener(IPAddress.Parse(FDCConnection.DefaultFDCHostName), FDCConnection.DefaultFDCHostPort);
            fdc.Start();
            try
            {
                using (var environment = new TestEnvironment(Settings, "true"))
                using (new RunningService())
                {
                    Assert.True(await RunningService.WaitFor(() => Task.FromResult(environment.Read(AutomaticSaleLog).Split(new[] { "Initialized" }, StringSplitOptions.None).Length == 3)));
                    var log = environment.Read(AutomaticSaleLog);
                    Assert.Contains("Se va a inicializar automáticamente el controlador de estaciones de servicio.", log);
                    Assert.Equal(3, log.Split(new[] { "estado actual Connected, estado anterior Disconnected" }, StringSplitOptions.None).Length);
                    Assert.True(PSSController.IsInstanceByEnvironmentSet(LanbetroEnvironmentType.Standard, null));
                    Assert.True(PSSControllerMX.IsInstanceByEnvironmentSet(LanbetroEnvironmentType.Standard, null));
                    Assert.Equal("TPV-TEST", ((POSMainController)POSMainController.InstanceByEnvironment(LanbetroEnvironmentType.Standard, null)).Identity);
                }
            }
            finally
            {
                fdc.Stop();
            }
        }

        [Fact]
        public async Task ServiceLogsTheFailureWhenTheFDCCannotBeReached()
        {
            using (var environment = new TestEnvironment(Settings, "1"))
            using (new RunningService())
            {
                Assert.True(await RunningService.WaitFor(() => Task.FromResult(environment.Read(AutomaticSaleLog).Split(new[] { "InitializationFailed" }, StringSplitOptions.None).Length == 3)));
            }
        }

        [Fact]
        public async Task ServiceLeavesThePSSControllersAloneWhenThePOSDoesNotForceAutomaticSale()
        {
            using (var environment = new TestEnvironment(Settings, "false"))
            using (new RunningService())
            {
                Assert.True(await RunningService.WaitFor(() => Task.FromResult(environment.Read(@"C:\QuaneNix\Logs\QuaneNix_DefaultLog.txt").Contains("identidad TPV-TEST"))));
                await Task.Delay(1000);
                Assert.False(PSSController.IsInstanceByEnvironmentSet(LanbetroEnvironmentType.Standard, null));
                Assert.False(PSSControllerMX.IsInstanceByEnvironmentSet(LanbetroEnvironmentType.Standard, null));
                Assert.Equal(string.Empty, environment.Read(AutomaticSaleLog));
            }
        }

        [Fact]
        public async Task UpdateServiceLinkKeepsTryingAndStartsAgainAfterTheHubReturns()
        {
            const string url = "http://127.0.0.1:18096/";
            var mainController = POSMainController.InstanceByEnvironment(LanbetroEnvironmentType.None, null);
            var connection = new HubClientConnection(url, ConfigurationHelper.UpdateServiceSignalRServebProxyHubName);
            try
            {
                ((IUpdatesController)mainController).StartCommunicationWithUpdateService(connection, 200);
                await Task.Delay(1000);
                Assert.NotEqual(HubClientConnectionStatus.Running, connection.GetCurrentState());
                for (int hubStart = 0; hubStart < 2; hubStart++)
                {
                    using (var hub = StartUpdateServiceHub(url))
                    {
                        Assert.True(await RunningService.WaitFor(() => Task.FromResult(connection.GetCurrentState() == HubClientConnectionStatus.Running)));
                        await hub.StopAsync();
                    }
                    Assert.True(await RunningService.WaitFor(() => Task.FromResult(connection.GetCurrentState() != HubClientConnectionStatus.Running)));
                }
            }
            finally
            {
                mainController.Dispose();
            }
        }

        private static IWebHost StartUpdateServiceHub(string url)
        {
            var host = new WebHostBuilder().UseKestrel().UseUrls(url).UseShutdownTimeout(TimeSpan.FromSeconds(1))
                .ConfigureServices(services => services.AddSignalR())
                .Configure(app => app.UseSignalR(routes => routes.MapHub<UpdateServiceHub>("/" + ConfigurationHelper.UpdateServiceSignalRServebProxyHubName)))
                .Build();
            host.Start();
            return host;
        }

        public class UpdateServiceHub : Hub
        {
        }
    }
}
