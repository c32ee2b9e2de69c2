/*
 * Builds the daemon's settings in code: a full logging setup, log levels read from a JSON
 * configuration file, host URLs with built-in fallbacks, static web server settings, a CORS policy
 * and a set of wait times. GetDefaultLogManagerConfiguration awaits GetLocalLogLevelTypeList for
 * the root logger's levels, then maps fixed logger type names to named rolling-file appenders. The
 * level readers and the four URL getters share one pattern: start from a default, read one
 * property from the file whose path DefaultQuaneNixConfigurationFullFileName builds on
 * WebServerRootFolderFullPath, and keep the default whenever reading, parsing or validation fails.
 * The level readers also record such a failure in the Windows Application event log under
 * ServiceName. ConfigurePolicy calls GetWebServerHostUrl, so the web server URL setting also
 * shapes the allowed CORS origins.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using QuaneNix.Logging;
using QuaneNix.Core.Common;
using SensitiveDataFilter = QuaneNix.Logging.FilterLogLevelMatch;
using DenyAll = QuaneNix.Logging.FilterDenyAll;

#endregion

namespace QuaneNix.Daemon.DesktopExecution
{
    
    /// <summary>
    /// Every member is static and, apart from the ServiceName field, each one returns either a
    /// literal or an object built fresh on each call, so callers can change a returned list or
    /// dictionary without affecting later callers.
    /// </summary>
    internal static class ConfigurationHelper
    {
        #region Public properties

        /// <summary>
        /// Builds a new configuration on each call: a root logger whose levels come from the JSON
        /// file, one logger per listed type name with its own appender names, and one rolling-file
        /// appender per appender name. Its only await is the level lookup, which handles its own
        /// failures and falls back to defaults. Any exception raised while building the object,
        /// such as a duplicate dictionary key, is rethrown as ConfigurationException.
        /// </summary>
        internal static async Task<LogManagerConfiguration> GetDefaultLogManagerConfiguration()
        {
            try
            {
                // These names are the keys that join the two dictionaries below: each logger lists
                // appender names, and each of the fifteen names declared here has exactly one
                // entry in the appender dictionary. Since both sides read the same variable,
                // changing a value here keeps them matched.
                string dafaultAppenderName = "AppenderDefault";
                string replicaAppenderName = "AppenderReplica";
                string serviceLifeCycleAppenderName = "AppenderServiceLifeCycle";
                string changeForecourtPricesAppenderName = "AppenderChangeForecourtPrices";
                string automaticSaleForSuppliesTransactionsAppenderName = "AppenderAutomaticSaleForSupplies";
                string paymentTerminalIntegrationAppenderName = "AppenderPaymentTerminalIntegration";
                string subsystemTheNamelessPromotionEngineAuditAppenderName = "AppenderSubsystemTheNamelessPromotionEngineAudit";
                string documentsToInsertDebugAppenderName = "AppenderDocumentsToInsertDebug";
                string promotionsAppenderName = "AppenderPromotions";
                string promotionsCustomDebugAppenderName = "AppenderPromotionsCustomDebug";
                string webRequestorAppenderName = "AppenderDocumentsToWebRequestor";
                string domsConnectorSocketsAppenderName = "AppenderDOMSConnectorSockets";
                // A separate key from the one above, so the connector logger writes to two
                // appenders, and each appender has its own file and settings.
                string domsConnectorSocketsAppenderName_Debug = "AppenderDOMSConnectorSockets.Debug";

                // These two names serve only the two ProyectCert loggers at the end of the logger
                // dictionary.
                string changeForecourtPricesProyectCertMXAppenderName = "AppenderChangeForecourtPricesMX";
                string suppliesTransactionsAutomaticSalePSSMXAppenderName = "AppenderSuppliesTransactionsAutomaticSalePSSMX";
                // If the configuration file is missing or its value is unusable, this returns
                // Info, Warn, Error and Fatal instead of throwing, so a bad setting does not stop
                // the logging setup.
                IList<LogLevelType> rootOwnLogLevelList = await ConfigurationHelper.GetLocalLogLevelTypeList().ConfigureAwait(false);
                // Collection initializers call Add for each entry, so a repeated logger or
                // appender key throws ArgumentException while this object is built, and the catch
                // below turns that into ConfigurationException.
                LogManagerConfiguration output = new LogManagerConfiguration
                {
                    RootLoggerConfiguration = new LogManagerConfigurationLogger()
                    {
                        Type = typeof(Logger),
                        OwnLogLevelList = rootOwnLogLevelList,
                        OwnAppenderNameList = new List<string>() { dafaultAppenderName }, //This is inherited
                        IsAppendersAdditivityActivated = true
                    },

                    OtherLoggerConfigurationDictionary = new Dictionary<string, LogManagerConfigurationLogger>
                    {
                        {
                            "QuaneNix.Daemon.DesktopExecution.Program", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { serviceLifeCycleAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },

                        {
                            "QuaneNix.Daemon.DesktopExecution.Startup", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { serviceLifeCycleAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },

                        {
                            "QuaneNix.Daemon.DesktopExecution.CydeRel", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { serviceLifeCycleAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },

                        {
                            "QuaneNix.PSSController.ForecourtPricesSynchronizationHelper", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { changeForecourtPricesAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },
                        {
                            "QuaneNix.PSSController.AutomaticSaleForSupplies", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { automaticSaleForSuppliesTransactionsAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },
                        {
                            "QuaneNix.PaymentTerminalController", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { paymentTerminalIntegrationAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },

                        {
                            "QuaneNix.Core.DAC.SQLite.DBManagementDAC.Replica", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { replicaAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },

                        {
                            "QuaneNix.Core.BC.TheNamelessSubsystemPromotionAuditBC", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { subsystemTheNamelessPromotionEngineAuditAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },

                        {
                            "QuaneNix.Controller.POSMain.SubsystemPromotionManager", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { promotionsAppenderName, promotionsCustomDebugAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },
                        {
                            "QuaneNix.Core.BC.PromotionLegacyBC_ExecutionLocal", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { promotionsAppenderName, promotionsCustomDebugAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },
                        {
                            "QuaneNix.Core.BC.PromotionTheNamelessBC_ExecutionLocal", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { promotionsAppenderName, promotionsCustomDebugAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },

                        {
                            "QuaneNix.Core.DAC.SQLite.PromotionLegacyDAC", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { promotionsAppenderName, promotionsCustomDebugAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },
                        {
                            "QuaneNix.Core.DAC.SQLServerCe.PromotionLegacyDAC", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { promotionsAppenderName, promotionsCustomDebugAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },
                        {
                            "QuaneNix.Core.DAC.SQLite.PromotionTheNamelessDAC", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { promotionsAppenderName, promotionsCustomDebugAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },
                        {
                            "QuaneNix.Core.DAC.SQLServerCe.PromotionTheNamelessDAC", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { promotionsAppenderName, promotionsCustomDebugAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },
                        {
                            QuaneNix.Core.Common.ConfigurationHelper.PromotionsDebugLoggerName, new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { promotionsAppenderName, promotionsCustomDebugAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },

                        {
                            "QuaneNix.Core.DAC.Service.WSCommunications.WSTransactions.WSTransactions", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace }, //Esta función es debug y está en la clase WSTransactions
                                OwnAppenderNameList = new List<string>() { documentsToInsertDebugAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },
                        {
                            "QuaneNix.Core.DAC.Service.ForecourtManualPriceChangeDAC_Service", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { dafaultAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },
                        {
                            "QuaneNix.Core.DAC.Service.WebRequestorHelper", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { webRequestorAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },

                        {
                            "QuaneNix.Connector.FDC.DOMSSockets", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { domsConnectorSocketsAppenderName, domsConnectorSocketsAppenderName_Debug },
                                IsAppendersAdditivityActivated = true
                            }
                        },

                        {
                            "QuaneNix.ProyectCert.PSSControllerMX.ForecourtPricesSynchronizationHelper", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { changeForecourtPricesProyectCertMXAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        },
                        {
                            "QuaneNix.ProyectCert.PSSControllerMX", new LogManagerConfigurationLogger()
                            {
                                Type = typeof(Logger),
                                OwnLogLevelList = new List<LogLevelType>() { LogLevelType.Trace, LogLevelType.Detail, LogLevelType.Info, LogLevelType.Warn, LogLevelType.Error, LogLevelType.Fatal },
                                OwnAppenderNameList = new List<string>() { suppliesTransactionsAutomaticSalePSSMXAppenderName },
                                IsAppendersAdditivityActivated = true
                            }
                        }
                    },
                    AppenderConfigurationDictionary = new Dictionary<string, LogManagerConfigurationAppender>
                    {
                        {
                            dafaultAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\QuaneNix_DefaultLog.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true
                                }
                            }
                        },
                        {
                            serviceLifeCycleAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\QuaneNix_LifeCycleLog.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true
                                }
                            }
                        },
                        {
                            changeForecourtPricesAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\QuaneNix_ChangeForecourtPricesLog.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true
                                }
                            }
                        },
                        {
                            automaticSaleForSuppliesTransactionsAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\QuaneNix_AutomaticSalesForSupplies.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true
                                }
                            }
                        },
                        {
                            paymentTerminalIntegrationAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\QuaneNix_PaymentTerminalIntegration.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true
                                }
                            }
                        },
                        {
                            promotionsAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\QuaneNix_Promotions.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true,
                                }
                            }
                        },
                        {
                            promotionsCustomDebugAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\QuaneNix_Promotions_Debug.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true,
                                    FilterHead = new SensitiveDataFilter(new DenyAll(null), triggerEvent: LogLevelType.Trace, mustContainSensitiveData: true)
                                }
                            }
                        },
                        {
                            subsystemTheNamelessPromotionEngineAuditAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\QuaneNix_TheNamelessSubsystemPromotionsEngine_Audit.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true
                                }
                            }
                        },
                        {
                            replicaAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\QuaneNix_Replica.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true
                                }
                            }
                        },
                        {
                            webRequestorAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\QuaneNix_WebRequestor.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true
                                }
                            }
                        },
                        {
                            documentsToInsertDebugAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\WSTPVTransactions.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true
                                }
                            }
                        },
                        {
                            domsConnectorSocketsAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\Connector.FDC.DOMSSockets.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true
                                }
                            }
                        },
                        {
                            domsConnectorSocketsAppenderName_Debug,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\Connector.FDC.DOMSSockets.DEBUG.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true,
                                    FilterHead = new SensitiveDataFilter(new DenyAll(null), triggerEvent: LogLevelType.Trace, mustContainSensitiveData: true)
                                }
                            }
                        },

                        {
                            changeForecourtPricesProyectCertMXAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\QuaneNix_ChangeForecourtPricesCertMXLog.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true
                                }
                            }
                        },
                        {
                            suppliesTransactionsAutomaticSalePSSMXAppenderName,
                            new LogManagerConfigurationAppender()
                            {
                                Type = typeof(AppenderRollingFile),
                                Configuration = new AppenderConfigurationRollingFile()
                                {
                                    FullFilePath = @"C:\QuaneNix\Logs\QuaneNix_DefaultLog_PSSCertMX.txt",
                                    Layout = new LayoutPredefinedFullInformation("Error rendering information"),
                                    MaximumFileSizeInBytes = 10485760, //10MB
                                    RollBackupsDirectoryFullPath = @"C:\QuaneNix\Logs\Backup\",
                                    MaximumAmountRollBackups = 100,
                                    MustCompressBackup = true
                                }
                            }
                        }
                    }
                };

                // Nothing is cached, so two calls return two separate configurations, and the root
                // levels are read from the file again each time.
                return output;
            }
            catch (System.Exception ex)
            {
                // The caught exception goes to the ConfigurationException constructor, so failures
                // leave this method as that one type.
                throw new ConfigurationException(ex);
            }
        }

        /// <summary>
        /// The lifecycle texts below are fixed literals, so the same text is returned on every
        /// read.
        /// </summary>
        internal static string ApplicationStartingLogMessage
        {
            get { return "Application Starting"; }
        }

        internal static string ApplicationStartedLogMessage
        {
            get { return "Application Started"; }
        }

        internal static string ApplicationStoppingLogMessage
        {
            get { return "Application Stopping"; }
        }

        internal static string ApplicationStoppedLogMessage
        {
            get { return "Application Stopped"; }
        }

        /// <summary>
        /// The method entry, error and warning texts are plain literals with no placeholders; any
        /// detail must be added by the caller.
        /// </summary>
        internal static string MethodEntryMessage
        {
            get { return "Entering method"; }
        }

        internal static string MethodErrorMessage
        {
            get { return "Method error"; }
        }

        internal static string MethodWarningMessage
        {
            get { return "Method warning"; }
        }

        /// <summary>
        /// 30000 milliseconds, which is 30 seconds, given as the wait limit when the log manager is
        /// closed.
        /// </summary>
        internal static int MaximumMillisecondsToWaitForLogManagerClosing
        {
            get { return 30000; }
        }

        #endregion
        #region Local logic specific helpers

        /// <summary>
        /// Reads the LocalTraceLevel property and turns its text into a level list through
        /// FormatHelper. If the file cannot be read, the value is blank or the conversion throws,
        /// the catch writes an Information entry to the Application event log and the method
        /// returns the four default levels. A failure to write the event entry is also swallowed,
        /// so the method does not throw for any of these cases.
        /// </summary>
        internal static async Task<IList<LogLevelType>> GetLocalLogLevelTypeList()
        {
            // Built before the try so that the catch can both list these levels in its message and
            // return them as the fallback.
            List<LogLevelType> output = new List<LogLevelType>()
            {
                LogLevelType.Info,
                LogLevelType.Warn,
                LogLevelType.Error,
                LogLevelType.Fatal
            };

            // Any exception from the read, the blank check or the conversion leads to the same
            // catch, so all three failures take one logging and fallback path.
            try
            {
                string propertyName = "LocalTraceLevel";
                string posConfigFileFullName = ConfigurationHelper.DefaultQuaneNixConfigurationFullFileName;
                string localTraceLevel = await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(posConfigFileFullName, propertyName).ConfigureAwait(false);
                // Throwing here sends the blank case down the catch path: a property that holds
                // only spaces ends with Info, Warn, Error and Fatal being returned, and an event
                // entry naming the property and file.
                if (string.IsNullOrWhiteSpace(localTraceLevel))
                    throw new GenericErrorException("No hay valor para [Property: " + propertyName + "] [FileFullName:" + posConfigFileFullName + "]");

                // Returning inside the try means the default list below is returned only after the
                // catch has run.
                return FormatHelper.FormatTraceLogLevelToLogLevelTypeList(localTraceLevel);
            }
            catch (Exception ex)
            {
                //Por si no se ha podido cargar el nivel de log en la configuración o el valor es incorrecto, mantenemos el nivel original.
                try
                {
                    // The using block disposes the EventLog handle even if WriteEntry throws.
                    using (EventLog eventLog = new EventLog("Application"))
                    {
                        // string.Join over the enum names gives the text Info,Warn,Error,Fatal
                        // inside the brackets of this message.
                        string errorMessage = string.Format("La propiedad LocalTraceLevel no se ha podido recuperar o el valor recuperado no esta soportado, se asignará el valor por defecto[{0}].",
                            string.Join(",", output.Select(x => x.ToString())));
                        // The source must be set before WriteEntry. Since ServiceName is a
                        // writable static field, a change to it at run time changes the source
                        // used here.
                        eventLog.Source = ConfigurationHelper.ServiceName;
                        // The entry is written as Information, not as an error, and carries the
                        // fallback message, the original exception's message, its HResult and its
                        // stack trace.
                        eventLog.WriteEntry(string.Format("Message: {0} - {1} - HResult: {2} - Stack: {3}", errorMessage, ex.Message, ex.HResult, ex.StackTrace), EventLogEntryType.Information);
                    }
                }
                catch 
                { 
                    // no hacemos nada si falla la escritura del event log
                }
            }

            // Reached only after the catch, since the success path returns from inside the try.
            return output;
        }

        /// <summary>
        /// Works like GetLocalLogLevelTypeList, but reads PlatformTraceLevel and falls back to a
        /// list holding only Error.
        /// </summary>
        internal static async Task<IList<LogLevelType>> GetPlatformLogLevelTypeList()
        {
            // On the fallback path the event message lists just Error between its brackets.
            List<LogLevelType> output = new List<LogLevelType>()
            {
                LogLevelType.Error
            };

            try
            {
                string propertyName = "PlatformTraceLevel";
                string posConfigFileFullName = ConfigurationHelper.DefaultQuaneNixConfigurationFullFileName;
                string platformTraceLevel = await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(posConfigFileFullName, propertyName).ConfigureAwait(false);
                // As in the local reader, a blank value is turned into an exception so that it
                // reaches the same logging and fallback path as a failed read.
                if (string.IsNullOrWhiteSpace(platformTraceLevel))
                    throw new GenericErrorException("No hay valor para [Property: " + propertyName + "] [FileFullName:" + posConfigFileFullName + "]");

                // An exception from the conversion is also caught below, leading to the Error-only
                // default.
                return FormatHelper.FormatTraceLogLevelToLogLevelTypeList(platformTraceLevel);
            }
            catch (Exception ex)
            {
                //Por si no se ha podido cargar el nivel de log en la configuración o el valor es incorrecto, mantenemos el nivel original.
                try
                {
                    using (EventLog eventLog = new EventLog("Application"))
                    {
                        string errorMessage = string.Format("La propiedad PlatformTraceLevel no se ha podido recuperar o el valor recuperado no esta soportado, se asignará el valor por defecto[{0}].",
                            string.Join(",", output.Select(x => x.ToString())));
                        eventLog.Source = ConfigurationHelper.ServiceName;
                        // Also written as Information, with the same message layout as the local
                        // reader so both failures read alike in the event log.
                        eventLog.WriteEntry(string.Format("Message: {0} - {1} - HResult: {2} - Stack: {3}", errorMessage, ex.Message, ex.HResult, ex.StackTrace), EventLogEntryType.Information);
                    }
                }
                catch 
                { // No hacemos nada si falla la escritura del event log
                }
            }

            return output;
        }
        #endregion
        #region Lanbetro Embedded specific helpers

        /// <summary>
        /// The root folder value has no trailing separator, so the backslash is added here before
        /// the file name tpv.config.json. Changing WebServerRootFolderFullPath moves this file too,
        /// and every setting reader in this class reads from it.
        /// </summary>
        internal static string DefaultQuaneNixConfigurationFullFileName
        {
            get { return ConfigurationHelper.WebServerRootFolderFullPath + @"\tpv.config.json"; }
        }

        /// <summary>
        /// Both properties here return their own names as text, so each key matches the member that
        /// supplies it.
        /// </summary>
        internal static string EnviromentConfigurationProviderAssemblyFile
        { get { return "EnviromentConfigurationProviderAssemblyFile"; } }

        internal static string EnviromentConfigurationProviderQualifiedClassName
        { get { return "EnviromentConfigurationProviderQualifiedClassName"; } }
        #endregion
        #region Web Server component specific helpers

        /// <summary>
        /// Starts from the private default and replaces it only when the WebServerHostUrl property
        /// holds non-blank text that Uri.TryCreate accepts. Read failures are swallowed, so callers
        /// always get some string and never an exception from the file.
        /// </summary>
        internal static async Task<string> GetWebServerHostUrl()
        {
            string output = ConfigurationHelper.DefaultWebServerHostUrl;
            try
            {
                string propertyName = "WebServerHostUrl";
                string posConfigFileFullName = ConfigurationHelper.DefaultQuaneNixConfigurationFullFileName;
                // When the file cannot be read this throws, the empty catch runs, and the default
                // set above is returned.
                string webServerUrl = await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(posConfigFileFullName, propertyName).ConfigureAwait(false);
                Uri parsedUriResult;
                // With UriKind.RelativeOrAbsolute nearly any non-blank text parses, since a string
                // such as abc is a valid relative URI, so in practice this check mostly screens
                // out blank values.
                if (!String.IsNullOrWhiteSpace(webServerUrl) && Uri.TryCreate(webServerUrl, UriKind.RelativeOrAbsolute, out parsedUriResult))
                    output = webServerUrl;
            }
            catch 
            { 
                // nothing to do here as we already contemple this case using defaults configuration values
            }
            return output;
        }

        /// <summary>
        /// Fixed root folder for the static web server; DefaultQuaneNixConfigurationFullFileName is
        /// also built from it.
        /// </summary>
        internal static string WebServerRootFolderFullPath
        {
            get { return @"C:\dist"; }
        }

        /// <summary>
        /// A new list is created on each read, holding only index.html, so a caller that adds names
        /// changes only its own copy.
        /// </summary>
        internal static IList<string> WebServerFullNameIndexFileList
        {
            get
            {
                return new List<string>()
                {
                    "index.html"
                };
            }
        }

        /// <summary>
        /// The comparer ignores case, so a file ending in .PNG finds image/png. Extensions not
        /// listed, such as .woff, have no entry, so a TryGetValue lookup returns false for them. A
        /// new dictionary is built on each read.
        /// </summary>
        internal static IDictionary<string, string> WebServerMimeTypeMapping
        {
            get
            {
                return new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
                {
                    { ".css", "text/css" },
                    { ".gif", "image/gif" },
                    { ".htm", "text/html" },
                    { ".html", "text/html" },
                    { ".ico", "image/x-icon" },
                    { ".jng", "image/x-jng" },
                    { ".jpeg", "image/jpeg" },
                    { ".jpg", "image/jpeg" },
                    { ".js", "application/javascript" },
                    { ".json", "application/json" },
                    { ".pdf", "application/pdf" },
                    { ".png", "image/png" },
                    { ".txt", "text/plain" },
                    { ".xml", "text/xml" },
                    { ".svg", "image/svg+xml" }
                };
            }
        }

        /// <summary>
        /// Adds settings to the given builder only for the DefaultCorsPolicy name; any other name
        /// returns the builder unchanged. The same builder instance is returned, so callers can
        /// chain further calls on it.
        /// </summary>
        internal static Microsoft.AspNetCore.Cors.Infrastructure.CorsPolicyBuilder ConfigurePolicy(string policyName, Microsoft.AspNetCore.Cors.Infrastructure.CorsPolicyBuilder policyBuilder)
        {
            switch (policyName)
            {
                // The origin list is copied into a new list before the web server's own origin is
                // added, so WebServerAllowedOriginUrlList is left unchanged.
                case "DefaultCorsPolicy":
                    // Credentials are allowed only from the front end's origins: the static web
                    // server's own and the allowed list.
                    var allowedOriginList = new List<string>(WebServerAllowedOriginUrlList);
                    if (Uri.TryCreate(GetWebServerHostUrl().Result, UriKind.Absolute, out Uri webServerUri))
                        allowedOriginList.Add(webServerUri.GetLeftPart(UriPartial.Authority));
                    // ASP.NET Core does not allow credentials together with AllowAnyOrigin, which
                    // is why the origins are named one by one through WithOrigins.
                    policyBuilder.AllowCredentials()
                                 .AllowAnyHeader()
                                 .AllowAnyMethod()
                                 .WithOrigins(allowedOriginList.ToArray());
                    break;
            }
            return policyBuilder;
        }

        /// <summary>
        /// One fixed local development origin, returned as a new list on each read.
        /// </summary>
        internal static IList<string> WebServerAllowedOriginUrlList 
        { get { return new List<string>() { "http://localhost:4200" }; } }

        #endregion

        #region WebApi Server component specific helpers
        /// <summary>
        /// Same fallback pattern as GetWebServerHostUrl, reading the WebAPIServerHostUrl property;
        /// blank text or a read failure keeps the private default.
        /// </summary>
        internal static async Task<string> GetWebAPIHostUrl()
        {
            string output = ConfigurationHelper.DefaultWebAPIHostUrl;
            try
            {
                string propertyName = "WebAPIServerHostUrl";
                string posConfigFileFullName = ConfigurationHelper.DefaultQuaneNixConfigurationFullFileName;
                string webApiServiceUrl = await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(posConfigFileFullName, propertyName).ConfigureAwait(false);
                Uri parsedUriResult;
                // As with the web server URL, RelativeOrAbsolute lets any non-blank text through,
                // so this mostly screens out blank values.
                if (!String.IsNullOrWhiteSpace(webApiServiceUrl) && Uri.TryCreate(webApiServiceUrl, UriKind.RelativeOrAbsolute, out parsedUriResult))
                    output = webApiServiceUrl;
            }
            catch 
            { 
                // nothing to do here as we already contemple this case using defaults configuration values
            }
            return output;
        }

        /// <summary>
        /// Name given to the Web API route, paired with the template below.
        /// </summary>
        internal static string WebAPIHostRouteName { get { return "API"; } }

        /// <summary>
        /// With this template a path such as Sales/Get/5 maps to controller Sales, action Get and
        /// id 5.
        /// </summary>
        internal static string WebAPIHostRouteTemplate { get { return "{controller}/{action}/{id}"; } }

        /// <summary>
        /// The origin and header values below are single asterisk strings, not lists.
        /// </summary>
        internal static string WebAPICorsOrigins { get { return "*"; } }

        internal static string WebAPICorsHeaders { get { return "*"; } }

        /// <summary>
        /// One comma-separated string naming three verbs; DELETE is not among them.
        /// </summary>
        internal static string WebAPICorsMethods { get { return "GET, POST, PUT"; } }

        /// <summary>
        /// 15000 milliseconds, which is 15 seconds, given as the wait for the Web API server before
        /// closing.
        /// </summary>
        internal static int MillisecondsToWaitForWebAPIServerBeforeClosing
        {
            get { return 15000; }
        }
        #endregion

        #region SignalR Server component specific helpers

        /// <summary>
        /// Same fallback pattern, reading the SignalRServerHostUrl property; blank text or a read
        /// failure keeps the private default.
        /// </summary>
        internal static async Task<string> GetSignalRServerHostUrl()
        {
            string output = ConfigurationHelper.DefaultSignalRServerHostUrl;
            try
            {
                string propertyName = "SignalRServerHostUrl";
                string posConfigFileFullName = ConfigurationHelper.DefaultQuaneNixConfigurationFullFileName;
                string signalRServerUrl = await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(posConfigFileFullName, propertyName).ConfigureAwait(false);
                Uri parsedUriResult;
                // Any non-blank value that parses as relative or absolute replaces the default
                // here.
                if (!String.IsNullOrWhiteSpace(signalRServerUrl) && Uri.TryCreate(signalRServerUrl, UriKind.RelativeOrAbsolute, out parsedUriResult))
                    output = signalRServerUrl;
            }
            catch 
            { 
                // nothing to do here as we already contemple this case using defaults configuration values
            }
            return output;
        }

        /// <summary>
        /// 15000 milliseconds, the same 15 seconds used for the Web API server.
        /// </summary>
        internal static int MillisecondsToWaitForSignalRServerBeforeClosing
        {
            get { return 15000; }
        }
        #endregion

        #region Update Service One Time Use Software SignalR Communication specific helpers

        /// <summary>
        /// Same fallback pattern, reading the UpdateServiceSignalRServerUrl property; blank text or
        /// a read failure keeps the private default.
        /// </summary>
        internal static async Task<string> GetUpdatesServiceSignalRServerUrl()
        {
            string output = ConfigurationHelper.DefaultUpdatesServiceSignalRServerUrl;
            try
            {
                string propertyName = "UpdateServiceSignalRServerUrl";
                string posConfigFileFullName = ConfigurationHelper.DefaultQuaneNixConfigurationFullFileName;
                string updateServiceSignalRServerUrl = await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(posConfigFileFullName, propertyName).ConfigureAwait(false);
                Uri parsedUriResult;
                // The same RelativeOrAbsolute check as the other URL getters, so mostly blank text
                // is rejected.
                if (!String.IsNullOrWhiteSpace(updateServiceSignalRServerUrl) && Uri.TryCreate(updateServiceSignalRServerUrl, UriKind.RelativeOrAbsolute, out parsedUriResult))
                    output = updateServiceSignalRServerUrl;
            }
            catch 
            { 
                // nothing to do here as we already contemple this case using defaults configuration values
            }
            return output;
        }

        /// <summary>
        /// Fixed hub name text returned to callers; the getter does no lookup.
        /// </summary>
        internal static string UpdateServiceSignalRServebProxyHubName
        {

            get { return "QuaneNixExecutionServiceHub"; }
        }

        /// <summary>
        /// 10000 milliseconds, which is 10 seconds, between connection attempts; being uint, the
        /// value cannot be negative.
        /// </summary>
        internal static uint MilisecondsBetweenUpdateServiceConnectionAttempts
        { get { return 10000; } }
        #endregion

        #region Printing Component specific helpers

        /// <summary>
        /// 128 times 1024 is 131072 bytes, that is 128 KiB; the L suffixes make the multiplication
        /// use long.
        /// </summary>
        internal static long PrintingHubMaxBufferSize
        {
            get { return 128L * 1024L; }
        }
        #endregion

        #region Auxiliary properties

        /// <summary>
        /// The four private defaults below all point to the loopback address, each on a different
        /// port, so the endpoints do not clash when the configuration file sets none of them.
        /// </summary>
        private static string DefaultUpdatesServiceSignalRServerUrl
        {
            get { return @"http://127.0.0.1:8096/"; }
        }

        private static string DefaultSignalRServerHostUrl
        {
            get { return @"http://127.0.0.1:8092/"; }
        }

        private static string DefaultWebAPIHostUrl
        {
            get { return @"http://127.0.0.1:8091/"; }
        }

        private static string DefaultWebServerHostUrl
        {
            get { return @"http://127.0.0.1:8080/"; }
        }

        #endregion
        /// <summary>
        /// A writable static field, not a constant, used as the event source by both level readers.
        /// </summary>
        internal static string ServiceName = "CydeRel";

        /// <summary>
        /// A getter-only auto-property, set once to 10000 milliseconds, which is 10 seconds.
        /// </summary>
        internal static int NumberOfMillisecondsToWaitDisposeTask { get; } = 10000;
    }
}
