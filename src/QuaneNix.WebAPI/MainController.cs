using QuaneNix.Controller.POSMain;
using QuaneNix.Core.Interface;
using QuaneNix.EnvironmentConfigurationProvider.Interface;
using System.Threading.Tasks;
using System.Web.Http;

namespace QuaneNix.WebAPI
{
    /// <summary>
    /// Web API del controlador principal del TPV
    /// </summary>
    public class MainController : ApiController
    {
        private LanbetroEnvironmentType EnvironmentType { get; }

        private IEnvironmentConfigurationProvider EnvironmentConfigurationProvider { get; }

        public MainController(LanbetroEnvironmentType environmentType, IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            EnvironmentType = environmentType;
            EnvironmentConfigurationProvider = environmentConfigurationProvider;
        }

        /// <summary>
        /// La aplicación TPV arranca con la identidad indicada
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> POSApplicationStarting(string id)
        {
            await POSMainController.InstanceByEnvironment(EnvironmentType, EnvironmentConfigurationProvider).POSApplicationStarting(id).ConfigureAwait(false);
            return Ok();
        }
    }
}
