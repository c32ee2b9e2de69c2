/*
 * Serves static files from a root directory through an HttpListener bound to one URL prefix. The
 * constructor creates the listener and registers the prefix. Start runs a background loop that
 * handles requests one at a time until Stop, and Dispose stops and closes the listener. IsStopped
 * is shared between that loop and Stop; ListenerLock keeps the listener from being started and
 * stopped at the same time. A request for "/" is served from the first index file that exists, any
 * path resolving outside the root gets a 404, and a CORS allow-origin header is added only for
 * listed referers.
 */
using QuaneNix.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace QuaneNix.Daemon.DesktopExecution
{
    internal class WebServer : IDisposable
    {
        private string Url { get; set; }
        private string RootDirectoryFullPath { get; set; }
        private IList<string> FullNameIndexFileList { get; }
        /// <summary>
        /// Starts true. Start sets it false, and Stop or a failure inside the loop sets it back to
        /// true, which also allows Start to run again.
        /// </summary>
        private bool IsStopped { get; set; } = true;
        private IDictionary<string, string> MimeTypeMappingDictionary { get; }
        private IList<string> AllowedOriginUrlList { get; }
        private HttpListener Listener { get; set; }
        private bool IsDisposed { get; set; } = false;
        /// <summary>
        /// Set only when the listener was created and the prefix accepted; Start refuses to run
        /// otherwise.
        /// </summary>
        private bool IsInitialized { get; set; } = false;
        private object ListenerLock { get; } = new object();

        public WebServer(string url, string path, IList<string> fullNameIndexFileList, IDictionary<string, string> mimeTypeMappingDictionary, IList<string> allowedOriginList)
        {
            Url = url;
            RootDirectoryFullPath = path;
            FullNameIndexFileList = fullNameIndexFileList;
            MimeTypeMappingDictionary = mimeTypeMappingDictionary;
            AllowedOriginUrlList = allowedOriginList;
            Initialize();
        }
        public void Start()
        {
            if (IsInitialized && !IsDisposed && IsStopped)
            {
                // Marked as running before the thread starts, so a Stop that comes first keeps the
                // listener from starting.
                IsStopped = false;
                // Because the lambda is async, the thread ends at its first await, and the loop
                // then continues on thread-pool threads.
                new Thread(async () =>
                {
                    try
                    {
                        lock (ListenerLock)
                        {
                            if (!IsStopped)
                            {
                                Listener.Start();
                            }
                        }

                        // Requests are processed one after another: the next GetContextAsync waits
                        // until Process finishes. When Stop stops the listener, the pending call
                        // throws, the inner catch absorbs it, and the loop sees IsStopped and
                        // exits.
                        while (!IsStopped)
                        {
                            try
                            {
                                HttpListenerContext context = await Listener.GetContextAsync();
                                await Process(context);
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached mainly when Listener.Start fails, for example when the prefix
                        // cannot be reserved. IsStopped is set so that Start can be called again.
                        IsStopped = true;
                        Logger?.LogError(ex);
                    }
                }).Start();
            }
            else
            {
                Logger?.LogError("No se ha atendido la petición de arrancar el servicio web debido a que no está en un estado adecuado (no existe, no está inicializado, o está en ejecución");
            }
        }

        public void Stop()
        {
            try
            {
                lock (ListenerLock)
                {
                    // The check makes Stop idempotent; calling it twice stops the listener only
                    // once.
                    if (!IsStopped)
                    {
                        Listener?.Stop();
                        IsStopped = true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger?.LogError("Error parando el servicio web. No se ha podido parar", e);
            }
        }

        private void Initialize()
        {
            try
            {
                Listener = new HttpListener();
                Listener.Prefixes.Add(Url);

                IsInitialized = true;
            }
            catch (Exception e)
            {
                Logger?.LogError("Error inicializando el servicio web. No se ha podido inicializar", e);
            }
        }

        private ILogger Logger { get; } = LogManager.GetLogger(typeof(WebServer));

        private async Task Process(HttpListenerContext context)
        {
            try
            {
                // The leading "/" is removed after unescaping. "/css/a%20b.css" becomes "css/a
                // b.css".
                string filename = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                filename = filename.Substring(1);

                // For the root path, the first index file that exists under the root is used. If
                // none exists, the name stays empty, the combined path is the root directory
                // itself, and File.Exists rejects it with a 404.
                if (string.IsNullOrEmpty(filename))
                {
                    foreach (var indexFile in FullNameIndexFileList)
                    {
                        if (File.Exists(Path.Combine(RootDirectoryFullPath, indexFile)))
                        {
                            filename = indexFile;
                            break;
                        }
                    }
                }

                // A rooted name makes Path.Combine discard the root, so the containment check
                // below, not this line, is what keeps requests inside the root.
                filename = Path.Combine(RootDirectoryFullPath, filename);

                if (IsInsideRootDirectory(filename) && File.Exists(filename))
                {
                    try
                    {
                        using (Stream input = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // Keys are looked up with the leading dot, as in ".css". Case handling
                            // depends on the comparer of the dictionary that was passed in.
                            // Unmapped extensions are sent as application/octet-stream.
                            if (!MimeTypeMappingDictionary.TryGetValue(Path.GetExtension(filename), out string mime))
                            {
                                mime = "application/octet-stream";
                            }

                            // Headers are sent with the first byte of the body, so the status is set
                            // before it.
                            context.Response.StatusCode = 200;
                            context.Response.ContentType = mime;
                            context.Response.ContentLength64 = input.Length;
                            // The "r" format writes RFC 1123 dates, the form HTTP headers use.
                            context.Response.AddHeader("Date", DateTime.UtcNow.ToString("r"));
                            context.Response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(filename).ToString("r"));
                            context.Response.AddHeader("Access-Control-Allow-Headers", "Content-Type");

                            var referer = context.Request.UrlReferrer?.GetLeftPart(UriPartial.Authority);

                            if (referer != null && AllowedOriginUrlList.Any(x => string.Equals(x, referer, StringComparison.OrdinalIgnoreCase)))
                            {
                                context.Response.AddHeader("Access-Control-Allow-Origin", referer);
                            }

                            // The buffer holds the whole file, so the loop normally finishes after
                            // one read plus the final zero-byte read.
                            byte[] buffer = new byte[input.Length];

                            while (true)
                            {
                                int nbytes = await input.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);

                                if (nbytes == 0)
                                {
                                    break;
                                }

                                await context.Response.OutputStream.WriteAsync(buffer, 0, nbytes).ConfigureAwait(false);
                            }
                        }

                        context.Response.OutputStream.Flush();
                    }
                    catch (Exception ex)
                    {
                        context.Response.StatusCode = 500;
                        Logger?.LogError(ex);
                    }
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex);

                context.Response.StatusCode = 500;
            }

            // Closing the output stream ends the response on every path, including 404 and 500.
            context?.Response?.OutputStream?.Close();
        }

        /// <summary>
        /// An empty root means the current directory. The appended separator stops sibling folders
        /// from matching: with root "C:\site", "C:\site2\x" fails because the comparison is against
        /// "C:\site\". The comparison ignores case.
        /// </summary>
        private bool IsInsideRootDirectory(string fullFileName)
        {
            string rootPath = string.IsNullOrEmpty(RootDirectoryFullPath) ? Directory.GetCurrentDirectory() : Path.GetFullPath(RootDirectoryFullPath);
            rootPath = rootPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            return Path.GetFullPath(fullFileName).StartsWith(rootPath, StringComparison.OrdinalIgnoreCase);
        }

        #region IDisposable Support
        /// <summary>
        /// Stopping before closing ends the request loop first. Once IsDisposed is set, Start
        /// refuses to run.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed && disposing)
                {
                    Stop();

                    Listener?.Close();
                }

                IsDisposed = true;
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
