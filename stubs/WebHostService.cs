// Stand-in for Microsoft.AspNetCore.Hosting.WindowsServices.WebHostService, which no registry
// serves for this build: a ServiceBase that runs an IWebHost as a Windows service.
using System;
using System.ServiceProcess;

namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    /// <summary>
    /// Runs an IWebHost as a service: OnStart starts the host between OnStarting and OnStarted;
    /// OnStop stops and disposes it between OnStopping and OnStopped.
    /// </summary>
    public class WebHostService : ServiceBase
    {
        private readonly IWebHost _host;

        public WebHostService(IWebHost host)
        {
            _host = host;
        }

        protected sealed override void OnStart(string[] args)
        {
            OnStarting(args);
            _host.Start();
            OnStarted();
        }

        protected sealed override void OnStop()
        {
            OnStopping();
            try
            {
                // The derived service may already have stopped and disposed the same host.
                _host.StopAsync().GetAwaiter().GetResult();
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                _host.Dispose();
                OnStopped();
            }
        }

        protected virtual void OnStarting(string[] args)
        {
        }

        protected virtual void OnStarted()
        {
        }

        protected virtual void OnStopping()
        {
        }

        protected virtual void OnStopped()
        {
        }
    }
}
