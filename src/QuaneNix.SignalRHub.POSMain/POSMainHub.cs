using Microsoft.AspNetCore.SignalR;
using QuaneNix.Controller.POSMain;

namespace QuaneNix.SignalRHub.POSMain
{
    /// <summary>
    /// Hub de TPV principal; el controlador, compartido por todas las conexiones, llega del contenedor
    /// </summary>
    public class POSMainHub : Hub
    {
        private IPOSMainController Controller { get; }

        public POSMainHub(IPOSMainController controller)
        {
            Controller = controller;
        }
    }
}
