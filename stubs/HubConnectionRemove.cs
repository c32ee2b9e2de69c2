// Stand-in for HubConnection.Remove(string), which the SignalR client served for this build (1.2)
// lacks: it drops every handler that On registered for the method name.
using System.Collections;
using System.Reflection;

namespace Microsoft.AspNetCore.SignalR.Client
{
    public static class HubConnectionRemoveExtensions
    {
        /// <summary>
        /// Removes all the handlers of the hub method.
        /// </summary>
        public static void Remove(this HubConnection hubConnection, string methodName)
        {
            var handlers = typeof(HubConnection).GetField("_handlers", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(hubConnection) as IDictionary;
            handlers?.Remove(methodName);
        }
    }
}
