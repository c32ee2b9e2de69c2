/*
 * Entry point that configures logging, builds an ASP.NET Core web host and runs it as a custom
 * Windows service. The host registers the environment configuration provider, writes warnings and
 * above to the Windows event log under the service name, listens on the SignalR URL and uses
 * Startup. Log configuration runs first so the later steps can log their failures; if it fails,
 * the error goes straight to the Application event log and startup continues.
 */
using QuaneNix.EnvironmentConfigurationProvider.Interface;
using QuaneNix.Logging;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using ILogger = QuaneNix.Logging.ILogger;

namespace QuaneNix.Daemon.DesktopExecution
{
    /// <summary>
    /// Clase encargada de iniciar el servicio
    /// </summary>
    public static class Program
    {
        #region Propiedades privadas

        /// <summary>
        /// Instancia de la clase logger a utilizar
        /// </summary>
        private static ILogger Logger => LogManager.GetLogger(typeof(Program));

        #endregion Propiedades privadas

        #region Métodos privados

        /// <summary>
        /// Rutina principal de arranque del servicio
        /// </summary>
        static async Task Main()
        {
            // Any failure is logged as fatal and rethrown wrapped; with async Main the exception
            // leaves the process unhandled.
            try
            {
                await ConfigureLogManager().ConfigureAwait(false);
                var host = await CreateWebHostBuilder().ConfigureAwait(false);
                host.RunAsCustomService();
            }
            catch (Exception ex)
            {
                Logger?.LogFatal(ConfigurationHelper.MethodErrorMessage, ex);
                throw new GenericErrorException(ex);
            }
        }

        /// <summary>
        /// Devuelve la estructura WebHost para CoreCLR
        /// </summary>
        /// <returns>Estructura WebHost para CoreCLR</returns>
        private static async Task<IWebHost> CreateWebHostBuilder()
        {
            try
            {
                // One provider instance is created here and registered as a singleton;
                // CydeRel reads this same instance from host.Services.
                var environmentConfigurationProvider = await EnvironmentConfigurationProviderHelper.GetEnvironmentConfigurationProviderConfigurated().ConfigureAwait(false);
                var signalRServerHostUrl = await ConfigurationHelper.GetSignalRServerHostUrl().ConfigureAwait(false);
                // CaptureStartupErrors(false) makes startup errors throw instead of being turned
                // into an error response, and the event log only receives entries at Warning level
                // or above.
                return WebHost.CreateDefaultBuilder().ConfigureServices
                    (services => services.AddSingleton(typeof(IEnvironmentConfigurationProvider),
                    (_) => environmentConfigurationProvider)).ConfigureLogging
                    (configure => configure.AddEventLog(
                    new Microsoft.Extensions.Logging.EventLog.EventLogSettings
                    {
                        SourceName = ConfigurationHelper.ServiceName
                    }).SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Warning)).CaptureStartupErrors(false).UseStartup<Startup>().UseUrls(signalRServerHostUrl).Build();
            }
            catch (Exception ex)
            {
                Logger?.LogFatal(ConfigurationHelper.MethodErrorMessage, ex);
                throw new GenericErrorException(ex);
            }
        }

        /// <summary>
        /// Rutina para configurar el gestor de log
        /// </summary>
        /// <returns>Tarea de gestión de tarea asíncrona</returns>
        private static async Task ConfigureLogManager()
        {
            try
            {
                // The log manager configuration is loaded from the defaults before LogManager is
                // configured with it.
                var logManagerConfiguration = await ConfigurationHelper.GetDefaultLogManagerConfiguration().ConfigureAwait(false);
                await LogManager.Configure(logManagerConfiguration).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // LogManager may not be usable at this point, so the error is written directly to
                // the Application event log; the inner empty catch keeps even that failure from
                // stopping Main, which then goes on without configured logging.
                try
                {
                    using (var eventLog = new EventLog("Application"))
                    {
                        eventLog.Source = "QuaneNix - ConfigureLogManager";
                        eventLog.WriteEntry($"Message: {ex.Message} - HResult: {ex.HResult} - Stack: {ex.StackTrace}", EventLogEntryType.Error);
                    }
                }
                catch
                {
                }
            }

        }
        #endregion Métodos privados
    }
}
