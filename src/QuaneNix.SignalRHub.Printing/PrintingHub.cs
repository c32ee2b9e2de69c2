using Microsoft.AspNetCore.SignalR;
using QuaneNix.Controller.Printing;

namespace QuaneNix.SignalRHub.Printing
{
    /// <summary>
    /// Hub de impresión; el controlador, compartido por todas las conexiones, llega del contenedor
    /// </summary>
    public class PrintingHub : Hub
    {
        private IPrintingController Controller { get; }

        public PrintingHub(IPrintingController controller)
        {
            Controller = controller;
        }
    }
}
