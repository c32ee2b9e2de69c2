using QuaneNix.Core.Common.Internals;
using QuaneNix.Core.Interface;
using QuaneNix.EnvironmentConfigurationProvider.Interface;

namespace QuaneNix.Controller.CustomerDisplay
{
    /// <summary>
    /// Controlador de pantalla de cliente
    /// </summary>
    public interface ICustomerDisplayController
    {
    }

    /// <summary>
    /// Controlador de pantalla de cliente, uno por entorno
    /// </summary>
    public class CustomerDisplayController : ICustomerDisplayController
    {
        private static InstanceByEnvironmentRegistry<CustomerDisplayController> Instances { get; } = new InstanceByEnvironmentRegistry<CustomerDisplayController>((environmentType, environmentConfigurationProvider) => new CustomerDisplayController());

        private CustomerDisplayController()
        {
        }

        /// <summary>
        /// Devuelve el controlador del entorno indicado
        /// </summary>
        public static ICustomerDisplayController InstanceByEnvironment(LanbetroEnvironmentType environmentType, IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            return Instances.Get(environmentType, environmentConfigurationProvider);
        }
    }
}
