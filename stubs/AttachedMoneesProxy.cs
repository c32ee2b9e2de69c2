// Stand-in for the audit monitor's client library (EdgeHub.Monitor.Cli.NetFwk.EESTerminal), which
// is not available: it builds each log element from its arguments and writes it as one JSON line
// to MonitorLogElements.jsonl in the working directory instead of sending it to the monitor.
using Newtonsoft.Json;
using System;
using System.IO;
using System.Web.Http;

namespace EdgeHub.Monitor.Cli.NetFwk.EESTerminal
{
    /// <summary>
    /// Level of a monitor log element.
    /// </summary>
    public enum Level
    {
        Trace,
        Debug,
        Information,
        Warning,
        Error,
        Critical
    }

    public static class AttachedMoneesProxy
    {
        private static readonly object SinkLock = new object();

        internal static string SinkFullFileName => Path.Combine(Directory.GetCurrentDirectory(), "MonitorLogElements.jsonl");

        /// <summary>
        /// Builds one log element and sends it to the local sink.
        /// </summary>
        public static void CreateAndSendLogElement(string origin, string category, string eventCode, string logName, Level level, DateTime localDate, DateTime utcDate, string message)
        {
            string line = JsonConvert.SerializeObject(new { origin, category, eventCode, logName, level = level.ToString(), localDate, utcDate, message });
            lock (SinkLock)
            {
                File.AppendAllText(SinkFullFileName, line + Environment.NewLine);
            }
        }
    }
}

namespace EdgeHub.Monitor.Cli.NetFwk.EESTerminal.Controllers
{
    /// <summary>
    /// Plain stand-in for the monitor's shell controller: the monitor commands other machines and
    /// is not rebuilt here, so it has no actions.
    /// </summary>
    public class ShellController : ApiController
    {
    }
}
