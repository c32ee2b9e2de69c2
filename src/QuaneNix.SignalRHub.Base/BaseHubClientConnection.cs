namespace QuaneNix.SignalRHub.Base
{
    /// <summary>
    /// Estados de una conexión cliente con un hub. El primero es el de una conexión que no se ha
    /// arrancado nunca.
    /// </summary>
    public enum HubClientConnectionStatus
    {
        Starting,
        Running,
        Pausing,
        Paused
    }

    /// <summary>
    /// Datos comunes de una conexión cliente con un hub
    /// </summary>
    public abstract class BaseHubClientConnection
    {
        /// <summary>
        /// Dirección del servidor, terminada en "/"
        /// </summary>
        public string ServerUrl { get; }

        /// <summary>
        /// Nombre del hub en el servidor
        /// </summary>
        public string HubProxyName { get; }

        /// <summary>
        /// Estado actual de la conexión
        /// </summary>
        public HubClientConnectionStatus Status { get; protected set; }

        protected BaseHubClientConnection(string serverUrl, string hubProxyName)
        {
            ServerUrl = serverUrl;
            HubProxyName = hubProxyName;
        }
    }
}
