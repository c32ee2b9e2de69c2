using System;
using System.Collections.Generic;

namespace QuaneNix.Logging
{
    /// <summary>
    /// Configuración completa del gestor de log
    /// </summary>
    public class LogManagerConfiguration
    {
        /// <summary>
        /// Configuración del logger raíz, usada por los loggers sin configuración propia
        /// </summary>
        public LogManagerConfigurationLogger RootLoggerConfiguration { get; set; }

        /// <summary>
        /// Configuración de los demás loggers, por nombre
        /// </summary>
        public IDictionary<string, LogManagerConfigurationLogger> OtherLoggerConfigurationDictionary { get; set; }

        /// <summary>
        /// Configuración de los appenders, por nombre
        /// </summary>
        public IDictionary<string, LogManagerConfigurationAppender> AppenderConfigurationDictionary { get; set; }
    }

    /// <summary>
    /// Configuración de un logger
    /// </summary>
    public class LogManagerConfigurationLogger
    {
        /// <summary>
        /// Tipo del logger a crear (Logger o derivado)
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Niveles que escribe el logger
        /// </summary>
        public IList<LogLevelType> OwnLogLevelList { get; set; }

        /// <summary>
        /// Nombres de los appenders propios del logger
        /// </summary>
        public IList<string> OwnAppenderNameList { get; set; }

        /// <summary>
        /// Indica si los eventos llegan también a los appenders de los loggers superiores
        /// </summary>
        public bool IsAppendersAdditivityActivated { get; set; }
    }

    /// <summary>
    /// Configuración de un appender
    /// </summary>
    public class LogManagerConfigurationAppender
    {
        /// <summary>
        /// Tipo del appender a crear
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Configuración específica del tipo de appender
        /// </summary>
        public object Configuration { get; set; }
    }
}
