using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QuaneNix.Logging
{
    /// <summary>
    /// Clase encargada de configurar el log y de entregar los loggers
    /// </summary>
    public static class LogManager
    {
        #region Private properties

        private static readonly object SyncRoot = new object();

        private static volatile Repository current;

        #endregion

        #region Public methods

        /// <summary>
        /// Devuelve el logger de nombre type.FullName, o null si no hay configuración
        /// </summary>
        public static ILogger GetLogger(Type type) => GetLogger(type?.FullName);

        /// <summary>
        /// Devuelve el logger del nombre indicado, o null si no hay configuración
        /// </summary>
        public static ILogger GetLogger(string name)
        {
            Repository repository = current;
            return repository == null || name == null ? null : repository.Loggers.GetOrAdd(name, repository.CreateLogger);
        }

        /// <summary>
        /// Aplica la configuración indicada, sustituyendo y cerrando la anterior
        /// </summary>
        public static Task Configure(LogManagerConfiguration configuration)
        {
            Replace(new Repository(configuration ?? throw new ArgumentNullException(nameof(configuration))));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Cierra todos los appenders; hasta volver a configurar, GetLogger devuelve null
        /// </summary>
        public static Task Close()
        {
            Replace(null);
            return Task.CompletedTask;
        }

        #endregion

        #region Private methods

        private static void Replace(Repository repository)
        {
            Repository previous;
            lock (SyncRoot)
            {
                previous = current;
                current = repository;
            }
            foreach (IAppender appender in previous?.Appenders.Values ?? Enumerable.Empty<IAppender>())
                appender.Close();
        }

        #endregion

        #region Repository

        /// <summary>
        /// Appenders y loggers creados para una configuración
        /// </summary>
        private sealed class Repository
        {
            private readonly LogManagerConfigurationLogger root;

            private readonly IDictionary<string, LogManagerConfigurationLogger> others;

            internal Repository(LogManagerConfiguration configuration)
            {
                root = configuration.RootLoggerConfiguration;
                others = configuration.OtherLoggerConfigurationDictionary ?? new Dictionary<string, LogManagerConfigurationLogger>();
                foreach (var item in configuration.AppenderConfigurationDictionary ?? new Dictionary<string, LogManagerConfigurationAppender>())
                {
                    IAppender appender = (IAppender)Activator.CreateInstance(item.Value?.Type ?? typeof(AppenderRollingFile));
                    appender.Initialize(item.Value?.Configuration);
                    Appenders[item.Key] = appender;
                }
            }

            internal Dictionary<string, IAppender> Appenders { get; } = new Dictionary<string, IAppender>();

            internal ConcurrentDictionary<string, ILogger> Loggers { get; } = new ConcurrentDictionary<string, ILogger>();

            /// <summary>
            /// Usa la configuración del nombre o de su antecesor configurado más cercano (si no, la raíz)
            /// y suma los appenders de los superiores hasta la raíz mientras la aditividad esté activa
            /// </summary>
            internal ILogger CreateLogger(string name)
            {
                string key = FindConfiguredName(name);
                LogManagerConfigurationLogger node = key != null ? others[key] : root;
                Logger logger = Activator.CreateInstance(node?.Type ?? typeof(Logger)) as Logger ?? new Logger();
                logger.Name = name;
                logger.LogLevels = new HashSet<LogLevelType>(node?.OwnLogLevelList ?? Enumerable.Empty<LogLevelType>());
                List<IAppender> appenders = new List<IAppender>();
                while (node != null)
                {
                    foreach (string appenderName in node.OwnAppenderNameList ?? Enumerable.Empty<string>())
                    {
                        if (appenderName != null && Appenders.TryGetValue(appenderName, out IAppender appender) && !appenders.Contains(appender))
                            appenders.Add(appender);
                    }
                    if (key == null || !node.IsAppendersAdditivityActivated)
                        break;
                    key = FindConfiguredName(ParentName(key));
                    node = key != null ? others[key] : root;
                }
                logger.Appenders = appenders;
                return logger;
            }

            private string FindConfiguredName(string name)
            {
                while (name != null && !others.ContainsKey(name))
                    name = ParentName(name);
                return name;
            }

            private static string ParentName(string name)
            {
                int index = name.LastIndexOf('.');
                return index > 0 ? name.Substring(0, index) : null;
            }
        }

        #endregion
    }
}
