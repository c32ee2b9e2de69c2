using Microsoft.AspNetCore.SignalR;
using QuaneNix.Controller.PaymentTerminal;

namespace QuaneNix.SignalRHub.PaymentTerminal
{
    /// <summary>
    /// Hub de terminal de pago; el controlador, compartido por todas las conexiones, llega del contenedor
    /// </summary>
    public class PaymentTerminalHub : Hub
    {
        private IPaymentTerminalController Controller { get; }

        public PaymentTerminalHub(IPaymentTerminalController controller)
        {
            Controller = controller;
        }
    }
}
