using QuaneNix.Controller.PSS;
using QuaneNix.Core.Common.Internals;
using QuaneNix.Core.Interface;
using QuaneNix.EnvironmentConfigurationProvider.Interface;
using System;
using System.Threading.Tasks;

namespace QuaneNix.Controller.ProyectCert.PSS
{
    /// <summary>
    /// Datos del evento de cambio de estado de la conexión MX
    /// </summary>
    public class ConnectionStateChangedEventArgs : QuaneNix.Controller.PSS.ConnectionStateChangedEventArgs
    {
        public ConnectionStateChangedEventArgs(ConnectionState actualState, ConnectionState priorState) : base(actualState, priorState)
        {
        }
    }

    /// <summary>
    /// Datos del evento de cambio de estado de la inicialización MX
    /// </summary>
    public class InitializeStateChangedEventArgs : QuaneNix.Controller.PSS.InitializeStateChangedEventArgs
    {
        public InitializeStateChangedEventArgs(InitializeState actualState) : base(actualState)
        {
        }
    }

    /// <summary>
    /// Controlador de estación de servicio MX
    /// </summary>
    public interface IPSSControllerMX : IDisposable
    {
        event Func<object, ConnectionStateChangedEventArgs, Task> ConnectionStateChanged;

        event Func<object, InitializeStateChangedEventArgs, Task> InitializeStateChanged;

        /// <summary>
        /// Inicia, sin bloquear, la conexión con el controlador de estación de servicio
        /// </summary>
        void Initialize();
    }

    /// <summary>
    /// Controlador de estación de servicio MX, uno por entorno
    /// </summary>
    public class PSSControllerMX : PSSControllerBase<ConnectionStateChangedEventArgs, InitializeStateChangedEventArgs>, IPSSControllerMX
    {
        private static InstanceByEnvironmentRegistry<PSSControllerMX> Instances { get; } = new InstanceByEnvironmentRegistry<PSSControllerMX>((environmentType, environmentConfigurationProvider) => new PSSControllerMX(environmentType));

        private LanbetroEnvironmentType EnvironmentType { get; }

        private PSSControllerMX(LanbetroEnvironmentType environmentType)
        {
            EnvironmentType = environmentType;
        }

        /// <summary>
        /// Devuelve el controlador del entorno indicado
        /// </summary>
        public static IPSSControllerMX InstanceByEnvironment(LanbetroEnvironmentType environmentType, IEnvironmentConfigurationProvider environmentConfigurationProvider)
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
