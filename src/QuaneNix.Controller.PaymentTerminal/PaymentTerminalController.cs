using QuaneNix.Core.Common.Internals;
using QuaneNix.Core.Interface;
using QuaneNix.EnvironmentConfigurationProvider.Interface;

namespace QuaneNix.Controller.PaymentTerminal
{
    /// <summary>
    /// Controlador de terminal de pago
    /// </summary>
    public interface IPaymentTerminalController
    {
    }

    /// <summary>
    /// Controlador de terminal de pago, uno por entorno
    /// </summary>
    public class PaymentTerminalController : IPaymentTerminalController
    {
        private static InstanceByEnvironmentRegistry<PaymentTerminalController> Instances { get; } = new InstanceByEnvironmentRegistry<PaymentTerminalController>((environmentType, environmentConfigurationProvider) => new PaymentTerminalController());

        private PaymentTerminalController()
        {
        }

        /// <summary>
        /// Devuelve el controlador del entorno indicado
        /// </summary>
        public static IPaymentTerminalController InstanceByEnvironment(LanbetroEnvironmentType environmentType, IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            return Instances.Get(environmentType, environmentConfigurationProvider);
        }
    }
}
