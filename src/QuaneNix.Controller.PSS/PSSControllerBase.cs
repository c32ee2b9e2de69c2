using QuaneNix.Logging;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace QuaneNix.Controller.PSS
{
    /// <summary>
    /// Estados de la conexión con el controlador de estación de servicio
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,
        Connected
    }

    /// <summary>
    /// Estados de la inicialización del controlador de estación de servicio
    /// </summary>
    public enum InitializeState
    {
        Initializing,
        Initialized,
        InitializationFailed
    }

    /// <summary>
    /// Conexión TCP con el controlador de estación de servicio (FDC), común a los controladores
    /// estándar y MX
    /// </summary>
    internal class FDCConnection : IDisposable
    {
        #region Propiedades privadas

        internal static string DefaultFDCHostName
        {
            get { return "127.0.0.1"; }
        }

        internal static int DefaultFDCHostPort
        {
            get { return 8097; }
        }

        private ILogger Logger => LogManager.GetLogger(LoggerType);

        private Type LoggerType { get; }

        private Func<ConnectionState, ConnectionState, Task> OnConnectionStateChanged { get; }

        private Func<InitializeState, Task> OnInitializeStateChanged { get; }

        private TcpClient TcpClient { get; set; }

        private ConnectionState State { get; set; } = ConnectionState.Disconnected;

        private bool IsDisposed { get; set; }

        #endregion Propiedades privadas

        /// <summary>
        /// Constructor principal: los delegados reciben los cambios de estado
        /// </summary>
        internal FDCConnection(Type loggerType, Func<ConnectionState, ConnectionState, Task> onConnectionStateChanged, Func<InitializeState, Task> onInitializeStateChanged)
        {
            LoggerType = loggerType;
            OnConnectionStateChanged = onConnectionStateChanged;
            OnInitializeStateChanged = onInitializeStateChanged;
        }

        /// <summary>
        /// Inicia la conexión en segundo plano, sin bloquear al llamante
        /// </summary>
        internal void Initialize()
        {
            Task.Run(ConnectAndListen);
        }

        private async Task ConnectAndListen()
        {
            await Notify(() => OnInitializeStateChanged(InitializeState.Initializing)).ConfigureAwait(false);
            var tcpClient = new TcpClient();
            try
            {
                await tcpClient.ConnectAsync(DefaultFDCHostName, DefaultFDCHostPort).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                tcpClient.Close();
                Logger?.LogError("No se ha podido conectar con el controlador de estación de servicio " + DefaultFDCHostName + ":" + DefaultFDCHostPort, ex);
                await Notify(() => OnInitializeStateChanged(InitializeState.InitializationFailed)).ConfigureAwait(false);
                return;
            }
            TcpClient = tcpClient;
            await ChangeState(ConnectionState.Connected).ConfigureAwait(false);
            await Notify(() => OnInitializeStateChanged(InitializeState.Initialized)).ConfigureAwait(false);
            try
            {
                var buffer = new byte[1024];
                // Lee hasta que el controlador cierra la conexión.
                while (await tcpClient.GetStream().ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false) > 0)
                {
                }
            }
            catch (Exception ex)
            {
                if (!IsDisposed)
                {
                    Logger?.LogError("Error en la conexión con el controlador de estación de servicio", ex);
                }
            }
            await ChangeState(ConnectionState.Disconnected).ConfigureAwait(false);
        }

        private Task ChangeState(ConnectionState actualState)
        {
            var priorState = State;
            State = actualState;
            return Notify(() => OnConnectionStateChanged(actualState, priorState));
        }

        /// <summary>
        /// Un error en un manejador sólo se registra, no interrumpe la conexión
        /// </summary>
        private async Task Notify(Func<Task> notification)
        {
            try
            {
                await notification().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex);
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
            TcpClient?.Close();
        }
    }

    /// <summary>
    /// Parte común de los controladores de estación de servicio estándar y MX: los eventos, la
    /// inicialización y la conexión con el controlador de estación de servicio
    /// </summary>
    public abstract class PSSControllerBase<TConnectionStateChangedEventArgs, TInitializeStateChangedEventArgs> : IDisposable
    {
        private FDCConnection FDCConnection { get; }

        public event Func<object, TConnectionStateChangedEventArgs, Task> ConnectionStateChanged;

        public event Func<object, TInitializeStateChangedEventArgs, Task> InitializeStateChanged;

        protected PSSControllerBase()
        {
            FDCConnection = new FDCConnection(GetType(),
                (actualState, priorState) => ConnectionStateChanged?.Invoke(this, CreateConnectionStateChangedEventArgs(actualState, priorState)) ?? Task.CompletedTask,
                (actualState) => InitializeStateChanged?.Invoke(this, CreateInitializeStateChangedEventArgs(actualState)) ?? Task.CompletedTask);
        }

        protected abstract TConnectionStateChangedEventArgs CreateConnectionStateChangedEventArgs(ConnectionState actualState, ConnectionState priorState);

        protected abstract TInitializeStateChangedEventArgs CreateInitializeStateChangedEventArgs(InitializeState actualState);

        /// <summary>
        /// Inicia, sin bloquear, la conexión con el controlador de estación de servicio
        /// </summary>
        public void Initialize()
        {
            FDCConnection.Initialize();
        }

        /// <summary>
        /// Cierra la conexión con el controlador de estación de servicio
        /// </summary>
        public virtual void Dispose()
        {
            FDCConnection.Dispose();
        }
    }
}
