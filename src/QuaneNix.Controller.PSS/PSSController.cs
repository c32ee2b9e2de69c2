using QuaneNix.Core.Common.Internals;
using QuaneNix.Core.Interface;
using QuaneNix.EnvironmentConfigurationProvider.Interface;
using System;
using System.Threading.Tasks;

namespace QuaneNix.Controller.PSS
{
    /// <summary>
    /// Datos del evento de cambio de estado de la conexión
    /// </summary>
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionState ActualState { get; }

        public ConnectionState PriorState { get; }

        public ConnectionStateChangedEventArgs(ConnectionState actualState, ConnectionState priorState)
        {
            ActualState = actualState;
            PriorState = priorState;
        }
    }

    /// <summary>
    /// Datos del evento de cambio de estado de la inicialización
    /// </summary>
    public class InitializeStateChangedEventArgs : EventArgs
    {
        public InitializeState ActualState { get; }

        public InitializeStateChangedEventArgs(InitializeState actualState)
        {
            ActualState = actualState;
        }
    }

    /// <summary>
    /// Controlador de estación de servicio
    /// </summary>
    public interface IPSSController : IDisposable
    {
        event Func<object, ConnectionStateChangedEventArgs, Task> ConnectionStateChanged;

        event Func<object, InitializeStateChangedEventArgs, Task> InitializeStateChanged;

        /// <summary>
        /// Inicia, sin bloquear, la conexión con el controlador de estación de servicio
        /// </summary>
        void Initialize();
    }

    /// <summary>
    /// Controlador de estación de servicio, uno por entorno
    /// </summary>
    public class PSSController : PSSControllerBase<ConnectionStateChangedEventArgs, InitializeStateChangedEventArgs>, IPSSController
    {
        private static InstanceByEnvironmentRegistry<PSSController> Instances { get; } = new InstanceByEnvironmentRegistry<PSSController>((environmentType, environmentConfigurationProvider) => new PSSController(environmentType));

        private LanbetroEnvironmentType EnvironmentType { get; }

        private PSSController(LanbetroEnvironmentType environmentType)
        {
            EnvironmentType = environmentType;
        }

        /// <summary>
        /// Devuelve el controlador del entorno indicado
        /// </summary>
        public static IPSSController InstanceByEnvironment(LanbetroEnvironmentType environmentType, IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            return Instances.Get(environmentType, environmentConfigurationProvider);
        }

        /// <summary>
        /// Indica si ya existe el controlador del entorno indicado
        /// </summary>
        public static bool IsInstanceByEnvironmentSet(LanbetroEnvironmentType environmentType, IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            return Instances.IsSet(environmentType);
        }

        protected override ConnectionStateChangedEventArgs CreateConnectionStateChangedEventArgs(ConnectionState actualState, ConnectionState priorState)
        {
            return new ConnectionStateChangedEventArgs(actualState, priorState);
        }

        protected override InitializeStateChangedEventArgs CreateInitializeStateChangedEventArgs(InitializeState actualState)
        {
            return new InitializeStateChangedEventArgs(actualState);
        }

        public override void Dispose()
        {
            base.Dispose();
            Instances.Remove(EnvironmentType, this);
        }
    }
}
