/*
 * Wraps a SignalR client HubConnection to the hub at ServerUrl followed by HubProxyName, and keeps
 * the Status inherited from BaseHubClientConnection. Start builds and starts a new connection each
 * time, releasing any earlier one, and moves Status from Starting to Running. Stop moves it from
 * Pausing to Paused. Start and Stop wrap failures in SignalRHub.Base exceptions, while
 * InvokeAsync, On and Remove swallow every exception. On registers handlers on the current
 * connection only, so it must be called after Start; a later Start builds a connection that lacks
 * them.
 */
using QuaneNix.Core.Common;
using QuaneNix.SignalRHub.Base;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace QuaneNix.Daemon.DesktopExecution
{
    internal class HubClientConnection : BaseHubClientConnection, IHubClientConnection
    {
        private HubConnection HubConnection { get; set; }
        /// <summary>
        /// Raised from HubConnection_Closed when the current connection closes.
        /// </summary>
        public event Func<Exception, Task> Closed;

        private bool _disposedValue = false; // To detect redundant calls

        public HubClientConnection(string serverUrl, string hubProxyName) : base(serverUrl, hubProxyName)
        {
        }

        public async Task Start(CancellationToken cancellationToken = default)
        {
            try
            {
                // Only Running returns early; every other status rebuilds the connection. If
                // validation or StartAsync fails, Status stays at Starting.
                if (Status == HubClientConnectionStatus.Running)
                {
                    return;
                }

                ValidationHelper.ValidateStringNotNullOrWhiteSpace(ServerUrl, nameof(ServerUrl));
                ValidationHelper.ValidateStringNotNullOrWhiteSpace(HubProxyName, nameof(HubProxyName));

                ManageConnectionStatusChanged(Status, HubClientConnectionStatus.Starting);

                var builderHubConnectionUrl = new StringBuilder(ServerUrl);

                builderHubConnectionUrl.Append(HubProxyName);

                // The connection of an earlier Start is released before it is replaced.
                if (HubConnection != null)
                {
                    // Unhooked first so that the released connection no longer forwards its close
                    // to Closed.
                    HubConnection.Closed -= HubConnection_Closed;
                    await HubConnection.DisposeAsync();
                }

                HubConnection = new HubConnectionBuilder().WithUrl(builderHubConnectionUrl.ToString()).Build();
                HubConnection.Closed += HubConnection_Closed;

                await HubConnection.StartAsync(cancellationToken);

                ManageConnectionStatusChanged(Status, HubClientConnectionStatus.Running);
            }
            catch (QuaneNix.Core.Interface.ValidationException ex)
            {
                // This handler must stay before the general one, so that validation failures keep
                // their own type instead of becoming GenericErrorException.
                throw new QuaneNix.SignalRHub.Base.ValidationException(ex);
            }
            catch (Exception ex)
            {
                throw new QuaneNix.SignalRHub.Base.GenericErrorException(ex);
            }
        }

        /// <summary>
        /// With no subscriber, Closed?.Invoke yields null and awaiting it throws; the empty catch
        /// absorbs that and any handler exception. With several subscribers, only the Task from the
        /// last one is awaited.
        /// </summary>
        private async Task HubConnection_Closed(Exception arg)
        {
            try
            {
                await Closed?.Invoke(arg);
            }
            catch
            {
            }
        }

        public async Task Stop(CancellationToken cancellationToken = default)
        {
            try
            {
                // Before any Start, HubConnection is null and awaiting the null result of ?.
                // throws. That surfaces as GenericErrorException with Status left at Pausing.
                if (Status == HubClientConnectionStatus.Paused)
                {
                    return;
                }

                ManageConnectionStatusChanged(Status, HubClientConnectionStatus.Pausing);

                await HubConnection?.StopAsync(cancellationToken);

                ManageConnectionStatusChanged(Status, HubClientConnectionStatus.Paused);
            }
            catch (Exception ex)
            {
                throw new QuaneNix.SignalRHub.Base.GenericErrorException(ex);
            }
        }

        public async Task InvokeAsync(string methodName, object arg, CancellationToken cancellationToken = default)
        {
            try
            {
                // With no connection, the awaited null task throws and the empty catch turns the
                // call into a silent no-op. The same holds for the other overloads.
                await HubConnection?.InvokeAsync(methodName, arg, cancellationToken);
            }
            catch
            {
            }
        }

        public async Task InvokeAsync(string methodName, object[] args, CancellationToken cancellationToken = default)
        {
            try
            {
                // The cast to object selects the single-argument overload, so the hub method
                // receives the whole array as one parameter rather than one argument per element.
                await HubConnection?.InvokeAsync(methodName, (object)args, cancellationToken);
            }
            catch
            {
            }
        }

        public async Task InvokeAsync(string methodName, CancellationToken cancellationToken = default)
        {
            try
            {
                await HubConnection?.InvokeAsync(methodName, cancellationToken);
            }
            catch
            {
            }
        }

        public void On<T>(string methodName, Action<T> handler)
        {
            try
            {
                HubConnection?.On(methodName, handler);
            }
            catch
            {
            }
        }

        public void Remove(string methodName)
        {
            try
            {
                HubConnection?.Remove(methodName);
            }
            catch
            {
            }
        }

        public HubClientConnectionStatus GetCurrentState()
        {
            return Status;
        }

        /// <summary>
        /// Only newStatus is used; oldStatus has no effect.
        /// </summary>
        private void ManageConnectionStatusChanged(HubClientConnectionStatus oldStatus, HubClientConnectionStatus newStatus)
        {
            Status = newStatus;
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (!_disposedValue && disposing)
                {
                    try
                    {
                        // Wait returns after at most NumberOfMillisecondsToWaitDisposeTask
                        // milliseconds without throwing on timeout, so _disposedValue is set even
                        // if disposal is still running.
                        HubConnection?.DisposeAsync().Wait(ConfigurationHelper.NumberOfMillisecondsToWaitDisposeTask);
                    }
                    catch
                    {
                    }

                    _disposedValue = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Swallows every exception, so Dispose never throws to the caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch
            {
            }
        }

        #endregion IDisposable Support
    }
}
