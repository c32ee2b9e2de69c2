/*
 * Keeps one main POS controller per environment, records the identity the POS application starts
 * with and keeps the update service connection alive in the background.
 * StartCommunicationWithUpdateService stores the connection and interval, hooks Closed and
 * launches the retry loop; the Closed handler stops the connection and relaunches that loop.
 * Dispose cancels the shared token source first, so neither path starts new attempts, then stops
 * and disposes the connection and leaves the registry.
 */
using QuaneNix.Core.Common.Internals;
using QuaneNix.Core.Interface;
using QuaneNix.EnvironmentConfigurationProvider.Interface;
using QuaneNix.Logging;
using QuaneNix.SignalRHub.Base;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuaneNix.Controller.POSMain
{
    /// <summary>
    /// Controlador principal del TPV, uno por entorno
    /// </summary>
    public class POSMainController : IPOSMainController, IUpdatesController
    {
        #region Propiedades privadas

        /// <summary>
        /// The factory ignores the configuration provider; only the environment type is kept.
        /// </summary>
        private static InstanceByEnvironmentRegistry<POSMainController> Instances { get; } = new InstanceByEnvironmentRegistry<POSMainController>((environmentType, environmentConfigurationProvider) => new POSMainController(environmentType));

        private static ILogger Logger => LogManager.GetLogger(typeof(POSMainController));

        private LanbetroEnvironmentType EnvironmentType { get; }

        /// <summary>
        /// Created once and never replaced, so once Dispose cancels it this instance makes no more
        /// connection attempts.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

        private IHubClientConnection UpdateServiceConnection { get; set; }

        private uint MillisecondsBetweenAttempts { get; set; }

        #endregion Propiedades privadas

        /// <summary>
        /// Identidad con la que ha arrancado la aplicación TPV
        /// </summary>
        public string Identity { get; private set; }

        private POSMainController(LanbetroEnvironmentType environmentType)
        {
            EnvironmentType = environmentType;
        }

        /// <summary>
        /// Devuelve el controlador del entorno indicado
        /// </summary>
        public static IPOSMainController InstanceByEnvironment(LanbetroEnvironmentType environmentType, IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            return Instances.Get(environmentType, environmentConfigurationProvider);
        }

        /// <summary>
        /// Indica si ya existe el controlador del entorno indicado
        /// </summary>
        public static bool IsInstanceByEnvironmentSet(LanbetroEnvironmentType environmentType, IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            // The provider is unused; this is true only after Get has actually created the
            // instance.
            return Instances.IsSet(environmentType);
        }

        public Task POSApplicationStarting(string identity)
        {
            Identity = identity;
            Logger?.LogInfo("La aplicación TPV se está iniciando con la identidad " + identity);
            // No asynchronous work is done; the returned task is already complete.
            return Task.CompletedTask;
        }

        public void StartCommunicationWithUpdateService(IHubClientConnection hubClientConnection, uint millisecondsBetweenAttempts)
        {
            UpdateServiceConnection = hubClientConnection;
            MillisecondsBetweenAttempts = millisecondsBetweenAttempts;
            // Hooked before the first Start, so any later close of the connection leads to a
            // reconnection.
            hubClientConnection.Closed += OnUpdateServiceConnection_Closed;
            // Not awaited: the caller returns at once and connection errors are only logged.
            Task.Run(ConnectToUpdateService);
        }

        /// <summary>
        /// Arranca la conexión y, si falla, lo intenta de nuevo tras el intervalo, hasta que se libera
        /// el controlador
        /// </summary>
        private async Task ConnectToUpdateService()
        {
            var cancellationToken = CancellationTokenSource.Token;
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // After the first successful Start the loop ends; later drops are handled by
                    // OnUpdateServiceConnection_Closed.
                    await UpdateServiceConnection.Start(cancellationToken).ConfigureAwait(false);
                    Logger?.LogInfo("Conectado con el servicio de actualizaciones");
                    return;
                }
                catch (Exception ex)
                {
                    Logger?.LogError("No se ha podido conectar con el servicio de actualizaciones, se reintentará en " + MillisecondsBetweenAttempts + " ms", ex);
                }
                try
                {
                    // With an interval of 5000, a failed Start is retried about every 5 s;
                    // cancelling ends the wait early, the exception is swallowed and the while
                    // check exits.
                    await Task.Delay(TimeSpan.FromMilliseconds(MillisecondsBetweenAttempts), cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// Al cerrarse la conexión se para y se vuelve a arrancar
        /// </summary>
        private async Task OnUpdateServiceConnection_Closed(Exception exception)
        {
            // Only Dispose cancels, so a close caused by disposing does not reconnect.
            if (CancellationTokenSource.IsCancellationRequested)
            {
                return;
            }
            Logger?.LogFail("Se ha cerrado la conexión con el servicio de actualizaciones: " + exception?.Message);
            try
            {
                await UpdateServiceConnection.Stop().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex);
            }
            // The handler returns without waiting for the reconnection.
            _ = Task.Run(ConnectToUpdateService);
        }

        public void Dispose()
        {
            // Cancelled before stopping so the Closed event raised by Stop returns early.
            CancellationTokenSource.Cancel();
            if (UpdateServiceConnection != null)
            {
                try
                {
                    // Waits at most 10 s; a failure thrown by Wait is logged and Dispose
                    // continues.
                    UpdateServiceConnection.Stop().Wait(TimeSpan.FromSeconds(10));
                }
                catch (Exception ex)
                {
                    Logger?.LogError(ex);
                }
                UpdateServiceConnection.Dispose();
            }
            // Removes the entry only if it still holds this instance, so the next
            // InstanceByEnvironment creates a new controller.
            Instances.Remove(EnvironmentType, this);
        }
    }
}
