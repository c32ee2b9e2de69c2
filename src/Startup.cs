/*
 * Sets up the web host that exposes the point-of-sale device controllers to clients over SignalR.
 * ConfigureServices registers a named CORS policy, Windows Event Log logging, one singleton per
 * controller interface and SignalR with camelCase JSON payloads. Configure then builds the request
 * pipeline under a "/signalr" path base, applies that same CORS policy and maps five hubs. Both
 * methods log any failure as fatal and rethrow it wrapped in GenericErrorException, so the host
 * stops starting instead of running half-configured.
 */
using System;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using QuaneNix.Controller.CustomerDisplay;
using QuaneNix.Controller.PaymentTerminal;
using QuaneNix.Controller.PSS;
using QuaneNix.Controller.ProyectCert.PSS;
using QuaneNix.Controller.Printing;

using QuaneNix.Core.Common.Internals;
using QuaneNix.Core.Interface;

using QuaneNix.EnvironmentConfigurationProvider.Interface;
using QuaneNix.Logging;

using ILogger = QuaneNix.Logging.ILogger;

namespace QuaneNix.Daemon.DesktopExecution
{
    public class Startup
    {
        /// <summary>
        /// The expression body calls LogManager.GetLogger on every access rather than caching one
        /// logger.
        /// </summary>
        private static ILogger Logger => LogManager.GetLogger(typeof(Startup));

        public IConfiguration Configuration { get; }

        /// <summary>
        /// The expression body returns None on every read, so each controller factory below gets
        /// the same environment type.
        /// </summary>
        private LanbetroEnvironmentType LanbetroEnvironmentType => LanbetroEnvironmentType.None;

        private IEnvironmentConfigurationProvider EnvironmentConfigurationProvider { get; }

        public Startup(IConfiguration configuration, IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            Configuration = configuration;
            EnvironmentConfigurationProvider = environmentConfigurationProvider;
        }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            try
            {
                services.AddCors(corsOptions =>
                {
                    // The name here must match the one passed to UseCors in Configure, or the
                    // pipeline will not find the policy.
                    corsOptions.AddPolicy("DefaultCorsPolicy", policyBuilder => ConfigurationHelper.ConfigurePolicy(
                        "DefaultCorsPolicy", policyBuilder));
                });

                // Add Logging EventLog
                services.AddLogging(loggingConfig =>
                {
                    // Entries go to the Event Log under the service name, and the minimum level
                    // drops anything below Warning from these providers.
                    loggingConfig.AddEventLog(new Microsoft.Extensions.Logging.EventLog.EventLogSettings()
                    {
                        SourceName = ConfigurationHelper.ServiceName
                    })
                        .SetMinimumLevel(LogLevel.Warning);
                });

                // Each factory runs at most once, on first resolve, and ignores the service
                // provider. Controllers are built only from the fixed environment type and the
                // environment provider given to the constructor.
                services.AddSingleton<ICustomerDisplayController>((_) =>
                        CustomerDisplayController.InstanceByEnvironment(LanbetroEnvironmentType,
                        EnvironmentConfigurationProvider))
                    .AddSingleton<IPaymentTerminalController>((_) =>
                        PaymentTerminalController.InstanceByEnvironment(LanbetroEnvironmentType,
                        EnvironmentConfigurationProvider))
                    .AddSingleton<IPrintingController>((_) =>
                        PrintingController.InstanceByEnvironment(LanbetroEnvironmentType,
                        EnvironmentConfigurationProvider))
                    .AddSingleton<IPSSController>((_) =>
                        PSSController.InstanceByEnvironment(LanbetroEnvironmentType,
                        EnvironmentConfigurationProvider))
                    .AddSingleton<IPSSControllerMX>((_) =>
                        PSSControllerMX.InstanceByEnvironment(LanbetroEnvironmentType,
                        EnvironmentConfigurationProvider))
                    .AddSingleton<Controller.POSMain.IPOSMainController>((_) =>
                        Controller.POSMain.POSMainController.InstanceByEnvironment(LanbetroEnvironmentType,
                        EnvironmentConfigurationProvider));

                // Detailed errors send exception messages from hub methods back to the calling
                // client.
                services.AddSignalR(hubOptions => hubOptions.EnableDetailedErrors = true)
                    .AddJsonProtocol(jsonOptions =>
                    {
                        // Hub payload properties are written and read in camelCase, so a
                        // PascalCase C# property such as TotalAmount reaches clients as
                        // totalAmount.
                        jsonOptions.PayloadSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
                        {
                            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                        };
                    });
            }
            catch (Exception ex)
            {
                // The null-conditional call still lets the wrapped exception be thrown if no
                // logger is returned.
                Logger?.LogFatal(ConfigurationHelper.MethodErrorMessage, ex, nameof(ConfigureServices));

                throw new GenericErrorException(ex);
            }
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app)
        {
            try
            {
                // Requests whose path starts with "/signalr" have that prefix moved to the path
                // base, so a client reaches the PSS hub at "/signalr/pssHub". CORS comes before
                // SignalR so cross-origin preflight requests are answered before hub routing.
                app.UsePathBase("/signalr")
                    .UseCors("DefaultCorsPolicy")
                    .UseSignalR(routes =>
                {
                    routes.MapHub<SignalRHub.CustomerDisplay.CustomerDisplayHub>("/customerDisplayHub");
                    routes.MapHub<SignalRHub.PaymentTerminal.PaymentTerminalHub>("/paymentTerminalHub");
                    // Only the printing hub sets a configured application buffer size; the other
                    // hubs keep the default.
                    routes.MapHub<SignalRHub.Printing.PrintingHub>("/printingHub", options =>
                    {
                        options.ApplicationMaxBufferSize = ConfigurationHelper.PrintingHubMaxBufferSize;
                    });
                    routes.MapHub<SignalRHub.PSS.PSSHub>("/pssHub");
                    routes.MapHub<SignalRHub.POSMain.POSMainHub>("/posMainHub");
                });
            }
            catch (Exception e)
            {
                // This logs the exception with just the method name, without the
                // MethodErrorMessage format used in ConfigureServices.
                Logger?.LogFatal(e, nameof(Configure));

                throw new GenericErrorException(e);
            }
        }
    }
}
