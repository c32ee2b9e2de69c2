using QuaneNix.Core.Common.Internals;
using QuaneNix.Core.Interface;
using QuaneNix.EnvironmentConfigurationProvider.Interface;

namespace QuaneNix.Controller.Printing
{
    /// <summary>
    /// Controlador de impresión
    /// </summary>
    public interface IPrintingController
    {
    }

    /// <summary>
    /// Controlador de impresión, uno por entorno
    /// </summary>
    public class PrintingController : IPrintingController
    {
        private static InstanceByEnvironmentRegistry<PrintingController> Instances { get; } = new InstanceByEnvironmentRegistry<PrintingController>((environmentType, environmentConfigurationProvider) => new PrintingController());

        private PrintingController()
        {
        }

        /// <summary>
        /// Devuelve el controlador del entorno indicado
        /// </summary>
        public static IPrintingController InstanceByEnvironment(LanbetroEnvironmentType environmentType, IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            return Instances.Get(environmentType, environmentConfigurationProvider);
        }
    }
}
