using System;
using System.Collections.Generic;

namespace QuaneNix.Logging
{
    /// <summary>
    /// Clase encargada de filtrar por nivel los eventos de un logger y enviarlos a sus appenders
    /// </summary>
    public class Logger : ILogger
    {
        #region Internal properties

        internal string Name { get; set; }

        internal ICollection<LogLevelType> LogLevels { get; set; } = new HashSet<LogLevelType>();

        internal IList<IAppender> Appenders { get; set; } = new List<IAppender>();

        #endregion

        #region Public methods

        /// <inheritdoc/>
        public void LogInfo(string message) => Write(LogLevelType.Info, message, null, null);

        /// <inheritdoc/>
        public void LogError(Exception exception) => Write(LogLevelType.Error, null, exception, null);

        /// <inheritdoc/>
        public void LogError(string message) => Write(LogLevelType.Error, message, null, null);

        /// <inheritdoc/>
        public void LogError(string message, Exception exception) => Write(LogLevelType.Error, message, exception, null);

        /// <inheritdoc/>
        public void LogFatal(string message, Exception exception) => Write(LogLevelType.Fatal, message, exception, null);

        /// <inheritdoc/>
        public void LogFatal(string message, Exception exception, string methodName) => Write(LogLevelType.Fatal, message, exception, methodName);

        /// <inheritdoc/>
        public void LogFatal(Exception exception, string methodName) => Write(LogLevelType.Fatal, null, exception, methodName);

        /// <inheritdoc/>
        public void LogFail(string message) => Write(LogLevelType.Warn, message, null, null);

        #endregion

        #region Private methods

        private void Write(LogLevelType level, string message, Exception exception, string methodName)
        {
            try
            {
                if (!LogLevels.Contains(level))
                    return;
                LogEvent logEvent = new LogEvent(level, Name, methodName, message, exception);
                foreach (IAppender appender in Appenders)
                    appender.Append(logEvent);
            }
            catch
            {
                // El log nunca debe romper la aplicación
            }
        }

        #endregion
    }

    /// <summary>
    /// Evento de log que recorre filtros, layouts y appenders
    /// </summary>
    internal sealed class LogEvent
    {
        internal LogEvent(LogLevelType level, string loggerName, string methodName, string message, Exception exception)
        {
            Level = level;
            LoggerName = loggerName;
            MethodName = methodName;
            Message = message;
            Exception = exception;
        }

        internal DateTime Time { get; } = DateTime.Now;

        internal LogLevelType Level { get; }

        internal string LoggerName { get; }

        internal string MethodName { get; }

        internal string Message { get; }

        internal Exception Exception { get; }

        /// <summary>
        /// Ningún método de ILogger lo activa: los eventos ordinarios no llevan datos sensibles
        /// </summary>
        internal bool ContainsSensitiveData { get; set; }
    }
}
