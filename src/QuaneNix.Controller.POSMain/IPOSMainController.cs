using QuaneNix.SignalRHub.Base;
using System;
using System.Threading.Tasks;

namespace QuaneNix.Controller.POSMain
{
    /// <summary>
    /// Controlador principal del TPV
    /// </summary>
    public interface IPOSMainController : IDisposable
    {
        /// <summary>
        /// La aplicación TPV arranca con la identidad indicada
        /// </summary>
        Task POSApplicationStarting(string identity);
    }

    /// <summary>
    /// Comunicación con el servicio de actualizaciones
    /// </summary>
    public interface IUpdatesController
    {
        /// <summary>
        /// Mantiene, sin bloquear al llamante, la conexión con el servicio de actualizaciones,
        /// reintentando cada millisecondsBetweenAttempts
        /// </summary>
        void StartCommunicationWithUpdateService(IHubClientConnection hubClientConnection, uint millisecondsBetweenAttempts);
    }
}
