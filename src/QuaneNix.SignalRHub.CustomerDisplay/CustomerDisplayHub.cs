using Microsoft.AspNetCore.SignalR;
using QuaneNix.Controller.CustomerDisplay;

namespace QuaneNix.SignalRHub.CustomerDisplay
{
    /// <summary>
    /// Hub de pantalla de cliente; el controlador, compartido por todas las conexiones, llega del contenedor
    /// </summary>
    public class CustomerDisplayHub : Hub
    {
        private ICustomerDisplayController Controller { get; }

        public CustomerDisplayHub(ICustomerDisplayController controller)
        {
            Controller = controller;
        }
    }
}
