/*
 * Maps a trace level name to the list of LogLevelType values to enable. The levels nest: ERROR
 * gives only Error, WARNING adds Warning, DEBUG adds Debug, and ALLINFO adds UserInfo,
 * TechnicalInfo and Http.
 */
using QuaneNix.Logging;
using System.Collections.Generic;

namespace QuaneNix.Daemon.DesktopExecution
{
    public static class FormatHelper
    {
        /// <summary>
        /// The match is exact and case-sensitive. "error", an empty string or null all reach the
        /// default case and throw ValidationException.
        /// </summary>
        internal static List<LogLevelType> FormatTraceLogLevelToLogLevelTypeList(string traceLogLevel)
        {
            switch (traceLogLevel)
            {
                case "ERROR":
                    // Each call builds a new list, so a caller can change the result without
                    // affecting later calls.
                    return new List<LogLevelType>()
                    {
                        LogLevelType.Error
                    };
                case "WARNING":
                    return new List<LogLevelType>()
                    {
                        LogLevelType.Warning,
                        LogLevelType.Error
                    };
                case "DEBUG":
                    return new List<LogLevelType>()
                    {
                        LogLevelType.Warning,
                        LogLevelType.Error,
                        LogLevelType.Debug
                    };
                case "ALLINFO":
                    return new List<LogLevelType>()
                    {
                        LogLevelType.Warning,
                        LogLevelType.Error,
                        LogLevelType.Debug,
                        LogLevelType.UserInfo,
                        LogLevelType.TechnicalInfo,
                        LogLevelType.Http
                    };
                default:
                    throw new ValidationException("El valor [" + traceLogLevel + "] no es válido. Los posibles valores son ERROR, WARNING, DEBUG, ALLINFO.");
            }
        }
    }
}
