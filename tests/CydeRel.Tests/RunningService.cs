using Microsoft.AspNetCore.Hosting;
using System;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace QuaneNix.Daemon.DesktopExecution.Tests
{
    /// <summary>
    /// The service as Program.Main joins it (log manager configured, host built, CydeRel around
    /// it), started and stopped as the service host does.
    /// </summary>
    internal sealed class RunningService : IDisposable
    {
        private readonly CydeRel _service;
        private bool _isStopped;

        public RunningService()
        {
            // Started on the thread pool, as the service host starts it, away from the test's
            // synchronization context. Mono's Web API self host holds a pool thread for each of
            // the 200 requests it waits for, so the pool starts big enough for the other servers.
            ThreadPool.SetMaxThreads(1000, 1000);
            ThreadPool.SetMinThreads(400, 400);
            _service = Task.Run(async () =>
            {
                await Invoke<Task>("ConfigureLogManager");
                var service = new CydeRel(await Invoke<Task<IWebHost>>("CreateWebHostBuilder"));
                try
                {
                    typeof(ServiceBase).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new string[0] });
                }
                catch
                {
                    // A failed start ends the service's process; here the service is stopped to
                    // release what it had started.
                    typeof(ServiceBase).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
                    throw;
                }
                return service;
            }).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            if (!_isStopped)
            {
                _isStopped = true;
                Task.Run(() => typeof(ServiceBase).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_service, null)).Wait();
            }
        }

        private static T Invoke<T>(string methodName)
        {
            return (T)typeof(Program).GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        }

        /// <summary>
        /// Waits up to two minutes for the condition.
        /// </summary>
        public static async Task<bool> WaitFor(Func<Task<bool>> condition)
        {
            for (int attempt = 0; attempt < 1200; attempt++)
            {
                try
                {
                    if (await condition().ConfigureAwait(false))
                    {
                        return true;
                    }
                }
                catch
                {
                }
                await Task.Delay(100).ConfigureAwait(false);
            }
            return false;
        }
    }
}
