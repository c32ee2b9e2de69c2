using Microsoft.AspNetCore.SignalR;
using QuaneNix.Controller.PSS;

namespace QuaneNix.SignalRHub.PSS
{
    /// <summary>
    /// Hub de estación de servicio; el controlador, compartido por todas las conexiones, llega del contenedor
    /// </summary>
    public class PSSHub : Hub
    {
        private IPSSController Controller { get; }

        public PSSHub(IPSSController controller)
        {
            Controller = controller;
        }
    }
}
