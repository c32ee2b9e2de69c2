using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuaneNix.SignalRHub.Base
{
    /// <summary>
    /// Conexión cliente con un hub de SignalR
    /// </summary>
    public interface IHubClientConnection : IDisposable
    {
        /// <summary>
        /// Se produce cuando el servidor cierra la conexión
        /// </summary>
        event Func<Exception, Task> Closed;

        Task Start(CancellationToken cancellationToken = default);

        Task Stop(CancellationToken cancellationToken = default);

        Task InvokeAsync(string methodName, object arg, CancellationToken cancellationToken = default);

        Task InvokeAsync(string methodName, object[] args, CancellationToken cancellationToken = default);

        Task InvokeAsync(string methodName, CancellationToken cancellationToken = default);

        void On<T>(string methodName, Action<T> handler);

        void Remove(string methodName);

        HubClientConnectionStatus GetCurrentState();
    }
}
