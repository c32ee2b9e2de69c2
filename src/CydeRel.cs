/*
 * Runs the application as a Windows service around an ASP.NET Core web host: the host given to the
 * constructor is also kept as the SignalR server and supplies the environment configuration
 * provider that every controller lookup here uses. On start it brings up a static web server, a
 * self-hosted Web API server and the update-service connection in parallel and waits for all
 * three. It then launches a background task that may initialize the service-station controllers,
 * and sends an audit record. On stop it disposes any controller instances already set for the
 * Standard environment, stops and disposes the three servers, and finally closes the log manager.
 */
using QuaneNix.Controller.POSMain;
using QuaneNix.Controller.PSS;
using QuaneNix.Controller.ProyectCert.PSS;
using QuaneNix.Core.Interface;
using QuaneNix.EnvironmentConfigurationProvider.Interface;
using QuaneNix.Factory;
using QuaneNix.Logging;
using QuaneNix.WebAPI;
using QuaneNix.WebAPI.MX;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Filters;
using System.Web.Http.SelfHost;
using Unity;
using Unity.Lifetime;
using EdgeHub.Monitor.Cli.NetFwk.EESTerminal;
using EdgeHub.Monitor.Cli.NetFwk.EESTerminal.Controllers;
namespace QuaneNix.Daemon.DesktopExecution
{
    /// <summary>
    /// Clase encargada del arranque, control y parada de QuaneNix como servicio de Windows
    /// </summary>
    public class CydeRel : WebHostService
    {
        #region Propiedades privadas

        /// <summary>
        /// Level attached to both audit records, the one sent at start and the one sent at stop,
        /// through AttachedMoneesProxy.
        /// </summary>
        private const Level MonitorLogLevel = (Level)4;

        /// <summary>
        /// Calls LogManager.GetLogger on every access instead of storing the result; callers use ?.
        /// so a null logger only skips the message.
        /// </summary>
        private static ILogger Logger => LogManager.GetLogger(typeof(CydeRel));

        /// <summary>
        /// Separate named logger for the automatic supply-sale path; the controller event handlers
        /// and the background connection task write to it.
        /// </summary>
        private static ILogger AutomaticSaleForSupplyLogger => LogManager.GetLogger("QuaneNix.PSSController.AutomaticSaleForSupplies");

        /// <summary>
        /// Assigned inside a Task.Run in OnStarting; OnStopping checks for null so a server that
        /// was never created is skipped.
        /// </summary>
        private IDisposable WebServer { get; set; }

        private IDisposable WebAPIServer { get; set; }

        /// <summary>
        /// The same IWebHost passed to the base class, kept as IDisposable so OnStopping can cast
        /// it back, stop it with a bounded wait and dispose it.
        /// </summary>
        private IDisposable SignalRServer { get; }

        /// <summary>
        /// Read once in the constructor; every InstanceByEnvironment and IsInstanceByEnvironmentSet
        /// call here pairs it with LanbetroEnvironmentType.
        /// </summary>
        private IEnvironmentConfigurationProvider EnvironmentConfigurationProvider { get; }

        /// <summary>
        /// Fixed to Standard, so start and stop always work on the Standard-environment controller
        /// instances.
        /// </summary>
        private LanbetroEnvironmentType LanbetroEnvironmentType => LanbetroEnvironmentType.Standard;

        /// <summary>
        /// Created by InitializeComponent and disposed in Dispose(bool) when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion Propiedades privadas

        #region Constructores

        /// <summary>
        /// Constructor principal
        /// </summary>
        public CydeRel(IWebHost host) : base(host)
        {
            // A failure is logged as fatal and rethrown wrapped, so no service object is returned
            // to the caller.
            try
            {                
                // GetRequiredService throws if the provider is missing from the host's services;
                // Program registers it before building the host.
                EnvironmentConfigurationProvider = host.Services.GetRequiredService<IEnvironmentConfigurationProvider>();
                // Keeping the host here lets OnStopping stop it explicitly, with a configured
                // timeout, before base.OnStopping runs.
                SignalRServer = host;                
                // Sets ServiceName from configuration once the provider has been read.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Logger?.LogFatal("Error crítico arrancando la aplicación", ex);
                throw new GenericErrorException(ex);
            }
        }

        #endregion Constructores

        #region Métodos Heredados

        /// <summary>
        /// Rutina para operaciones que deben realizarse antes de arrancar la aplicación
        /// </summary>
        /// <param name="args">Parámetros de arranque</param>
        protected override void OnStarting(string[] args)
        {            
            // Task.WaitAll reports failures from the parallel tasks as an AggregateException; it
            // is caught here, logged as fatal and rethrown wrapped, which aborts the start.
            try
            {
                Logger?.LogInfo(ConfigurationHelper.ApplicationStartingLogMessage);
                // The web, Web API and update-service startups run in parallel and are waited for, so
                // the servers are set before the start ends and their exceptions reach this catch
                // block.
                Task.WaitAll(
                    Task.Run(async () =>
                    {
                        // The URL is read asynchronously, then Start is called on the same task;
                        // the cast holds because CreateAndInitializeWebServer returns a WebServer.
                        WebServer = await CreateAndInitializeWebServer().ConfigureAwait(false);
                        ((WebServer)WebServer).Start();
                    }),
                    Task.Run(async () =>
                    {
                        // The server is built first and only then opened; awaiting OpenAsync means
                        // it is listening before WaitAll returns.
                        WebAPIServer = await CreateAndInitializeWebAPIServer().ConfigureAwait(false);
                        await ((HttpSelfHostServer)WebAPIServer).OpenAsync().ConfigureAwait(false);
                    }),
                    Task.Run(async () =>
                    {
                        // StartCommunicationWithUpdateService catches every exception itself, so
                        // this task does not fail the start.
                        await StartCommunicationWithUpdateService().ConfigureAwait(false);
                    }));
                // Runs only after the three tasks finish; it returns at once and its work
                // continues on a background task whose errors are only logged, so a
                // station-controller problem does not stop the service from starting.
                AutomaticallyConnectToFDCControllerIfNecessary();
                // Fire-and-forget: the audit record is not awaited and an exception inside it is
                // not observed here.
                Task.Factory.StartNew(() => AttachedMoneesProxy.CreateAndSendLogElement("OnStarting", "Auditoria_shell", "EVPRIN", "Bitacora_shell", MonitorLogLevel, DateTime.Now, DateTime.UtcNow, "Se inicio el servicio CydeRel en el sitio"));
                // The base start logic runs only after this class's servers are up.
                base.OnStarting(args);
            }
            catch (Exception ex)
            {
                Logger?.LogFatal("Error crítico arrancando la aplicación", ex);
                throw new GenericErrorException(ex);
            }
        }

        /// <summary>
        /// Rutina para operaciones que deben realizarse una vez está activa la aplicación
        /// </summary>
        protected override void OnStarted()
        {           
            // Only logs; the servers were opened in OnStarting.
            Logger?.LogInfo(ConfigurationHelper.ApplicationStartedLogMessage);
            base.OnStarted();
        }

        /// <summary>
        /// Rutina para operaciones que deben realizarse antes de parar la aplicación
        /// </summary>
        protected override void OnStopping()
        {
            // Errors are logged and not rethrown, so base.OnStopping still runs; an exception does
            // skip the remaining steps in this block, such as the disposal of servers not yet
            // handled.
            try
            {
                Logger?.LogInfo(ConfigurationHelper.ApplicationStoppingLogMessage);                
                // IsInstanceByEnvironmentSet is checked first so InstanceByEnvironment is called
                // only when an instance is reported as set for this environment.
                if (POSMainController.IsInstanceByEnvironmentSet(LanbetroEnvironmentType, EnvironmentConfigurationProvider))
                {                    
                    POSMainController.InstanceByEnvironment(LanbetroEnvironmentType, EnvironmentConfigurationProvider)?.Dispose();
                }
                // Same check-then-dispose pattern for the two service-station controllers that the
                // background connection task may have initialized.
                if (PSSController.IsInstanceByEnvironmentSet(LanbetroEnvironmentType, EnvironmentConfigurationProvider))
                {                    
                    PSSController.InstanceByEnvironment(LanbetroEnvironmentType, EnvironmentConfigurationProvider)?.Dispose();
                }
                if (PSSControllerMX.IsInstanceByEnvironmentSet(LanbetroEnvironmentType, EnvironmentConfigurationProvider))
                {                    
                    PSSControllerMX.InstanceByEnvironment(LanbetroEnvironmentType, EnvironmentConfigurationProvider)?.Dispose();
                }

                // Parar y liberar los puertos usados        
                if (WebServer != null)
                {                    
                    ((WebServer)WebServer).Stop();
                    WebServer.Dispose();
                }
                // Wait with a timeout returns false when the time runs out instead of throwing, so
                // Dispose runs whether or not CloseAsync finished.
                if (WebAPIServer != null)
                {                    
                    ((HttpSelfHostServer)WebAPIServer).CloseAsync().Wait(ConfigurationHelper.MillisecondsToWaitForWebAPIServerBeforeClosing);
                    WebAPIServer.Dispose();
                }
                // The host from the constructor is stopped with its own configured timeout before
                // it is disposed.
                if (SignalRServer != null)
                {                    
                    ((IWebHost)SignalRServer).StopAsync().Wait(ConfigurationHelper.MillisecondsToWaitForSignalRServerBeforeClosing);
                    SignalRServer.Dispose();
                }
                // Not awaited, like the start audit record.
                Task.Factory.StartNew(() => AttachedMoneesProxy.CreateAndSendLogElement("OnStopping", "Auditoria_shell", "EVPRIN", "Bitacora_shell", MonitorLogLevel, DateTime.Now, DateTime.UtcNow, "Se detuvo el servicio CydeRel del sitio"));
            }
            catch (Exception ex)
            {
                Logger?.LogError("Error al detener la aplicación", ex);
            }
            base.OnStopping();
        }

        /// <summary>
        /// Rutina para operaciones que deben realizarse una vez la aplicación ha sido parada
        /// </summary>
        protected override void OnStopped()
        {
            // The empty catch keeps a logging failure from preventing base.OnStopped.
            try
            {                
                Logger?.LogInfo(ConfigurationHelper.ApplicationStoppedLogMessage);                
                // Closing the log manager comes last because the earlier stop steps still log; the
                // wait is capped by configuration.
                LogManager.Close().Wait(ConfigurationHelper.MaximumMillisecondsToWaitForLogManagerClosing);
            }
            catch
            {
            }                
            base.OnStopped();
        }

        /// <summary>
        /// Disposes the container made in InitializeComponent, then lets the base class dispose its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Métodos Heredados

        #region Métodos Privados

        #region Manejadores de eventos de controlador de estación de servicio

        /// <summary>
        /// Only logs the reported transition from prior to actual state; any error while logging
        /// goes to the class logger. It returns a completed task because the handler has to return
        /// a Task.
        /// </summary>
        private Task OnController_ConnectionStateChanged(object sender, QuaneNix.Controller.PSS.ConnectionStateChangedEventArgs e)
        {
            try
            {
                AutomaticSaleForSupplyLogger?.LogInfo("Se ha recibido el evento: estado actual " + e.ActualState.ToString() + ", estado anterior " + e.PriorState.ToString());
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Logs the new initialization state of the PSS controller, with the same error handling as
        /// the connection handler.
        /// </summary>
        private Task OnController_InitializeStateChanged(object sender, QuaneNix.Controller.PSS.InitializeStateChangedEventArgs e)
        {
            try
            {
                AutomaticSaleForSupplyLogger?.LogInfo("Se ha recibido el evento " + e.ActualState.ToString());
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same logging as the handler above, for the event argument types of the ProyectCert.PSS
        /// controller.
        /// </summary>
        private Task OnController_ConnectionStateChangedMX(object sender, QuaneNix.Controller.ProyectCert.PSS.ConnectionStateChangedEventArgs e)
        {
            try
            {
                AutomaticSaleForSupplyLogger?.LogInfo("Se ha recibido el evento: estado actual " + e.ActualState.ToString() + ", estado anterior " + e.PriorState.ToString());
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Initialization-state handler for the ProyectCert.PSS controller, logging like the PSS
        /// version.
        /// </summary>
        private Task OnController_InitializeStateChangedMX(object sender, QuaneNix.Controller.ProyectCert.PSS.InitializeStateChangedEventArgs e)
        {
            try
            {
                AutomaticSaleForSupplyLogger?.LogInfo("Se ha recibido el evento " + e.ActualState.ToString());
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex);
            }
            return Task.CompletedTask;
        }

        #endregion Manejadores de eventos de controlador de estación de servicio

        /// <summary>
        /// Builds the Web API self-host but does not open it; OnStarting opens it after this
        /// returns.
        /// </summary>
        private async Task<HttpSelfHostServer> CreateAndInitializeWebAPIServer()
        {
            try
            {
                #region Configuración general

                var valuesControllerType = typeof(MainController);
                var valuesControllerTypeMx = typeof(ShellController);
                // The base address is read asynchronously from configuration.
                var webAPIHostUrl = await ConfigurationHelper.GetWebAPIHostUrl().ConfigureAwait(false);
                var config = new HttpSelfHostConfiguration(webAPIHostUrl);
                // One route template serves the controllers; id is optional, so URLs with or
                // without it match.
                config.Routes.MapHttpRoute(
                    name: ConfigurationHelper.WebAPIHostRouteName,
                    routeTemplate: ConfigurationHelper.WebAPIHostRouteTemplate,
                    defaults: new { id = RouteParameter.Optional });
                config.EnableCors(new EnableCorsAttribute(
                    ConfigurationHelper.WebAPICorsOrigins,
                    ConfigurationHelper.WebAPICorsHeaders,
                    ConfigurationHelper.WebAPICorsMethods));
                // Camel-case property names, omitted null values and ISO dates shape every JSON
                // response.
                var formatter = new JsonMediaTypeFormatter
                {
                    SerializerSettings = new JsonSerializerSettings
                    {
                        ContractResolver = new CamelCasePropertyNamesContractResolver(),
                        NullValueHandling = NullValueHandling.Ignore,
                        ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                        DateFormatHandling = DateFormatHandling.IsoDateFormat
                    }
                };
                // Clearing both the media types and the formatter collection leaves this formatter
                // as the only one, so application/json is the only format negotiated.
                formatter.SupportedMediaTypes.Clear();
                formatter.SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/json"));
                config.Formatters.Clear();
                config.Formatters.Add(formatter);
                // JsonFormatter returns the first JSON formatter in the collection, which is now
                // the one just added; with isValueSubstring true, an Accept header that merely
                // contains application/json selects it.
                config.Formatters.JsonFormatter.MediaTypeMappings.Add(
                    new RequestHeaderMapping("Accept",
                    "application/json",
                    StringComparison.InvariantCulture,
                    true,
                    "application/json"));

                #endregion Configuración general

                #region Inyección de dependencia de EnvironmentConfigurationProvider

                // The provider type comes from the configured assembly, and the Unity container
                // builds its own instances of that type rather than reusing the host's singleton.
                var environmentConfigurationProviderType = await EnvironmentConfigurationProviderHelper.GetTypeFromAssemblyEnviromentConfigurationProviderConfigured().ConfigureAwait(false);
                IUnityContainer container = new UnityContainer();
                // Controllers resolved through this container get the Standard environment type,
                // the same as LanbetroEnvironmentType in this service.
                container.RegisterInstance(QuaneNix.Core.Interface.LanbetroEnvironmentType.Standard);
                // HierarchicalLifetimeManager keeps one instance per container, and one per child
                // container if the resolver creates any.
                container.RegisterType(typeof(IEnvironmentConfigurationProvider), environmentConfigurationProviderType, new HierarchicalLifetimeManager());                

                config.DependencyResolver = new QuaneNix.WebAPI.UnityResolver(container);
                config.DependencyResolver = new QuaneNix.WebAPI.MX.UnityResolver(container);

                // Single throws unless exactly one ActionDescriptorFilterProvider is registered;
                // it is replaced by two Unity-aware providers that share the same container.
                var providers = config.Services.GetFilterProviders();
                var defaultprovider = providers.Single(i => i is ActionDescriptorFilterProvider);
                config.Services.Remove(typeof(IFilterProvider), defaultprovider);
                config.Services.Add(typeof(IFilterProvider), new QuaneNix.WebAPI.UnityFilterProvider(container));
                config.Services.Add(typeof(IFilterProvider), new QuaneNix.WebAPI.MX.UnityFilterProvider(container));

                #endregion Inyección de dependencia de EnvironmentConfigurationProvider

                // Constructing the server does not start listening.
                var server = new HttpSelfHostServer(config);
                return server;
            }
            catch (Exception ex)
            {
                // Any setup failure is wrapped with a specific message; it reaches OnStarting's
                // catch through WaitAll.
                throw new GenericErrorException("Error creando e inicializando el servidor de auto - hospedaje para el servidor de WebAPI", ex);
            }
        }

        /// <summary>
        /// No local catch: a failure reading the URL or building the server surfaces through
        /// WaitAll in OnStarting.
        /// </summary>
        private async Task<WebServer> CreateAndInitializeWebServer()
        {            
            var webServerHostUrl = await ConfigurationHelper.GetWebServerHostUrl().ConfigureAwait(false);
            return new WebServer(webServerHostUrl, ConfigurationHelper.WebServerRootFolderFullPath, ConfigurationHelper.WebServerFullNameIndexFileList, ConfigurationHelper.WebServerMimeTypeMapping, ConfigurationHelper.WebServerAllowedOriginUrlList);
        }

        /// <summary>
        /// Connects only if the POS main controller for this environment implements
        /// IUpdatesController; otherwise nothing happens. Every exception, including a failed URL
        /// lookup, is swallowed.
        /// </summary>
        private async Task StartCommunicationWithUpdateService()
        {
            try
            {
                var hubClientConnection = new HubClientConnection(await ConfigurationHelper.GetUpdatesServiceSignalRServerUrl().ConfigureAwait(false), ConfigurationHelper.UpdateServiceSignalRServebProxyHubName);
                var updateController = POSMainController.InstanceByEnvironment(LanbetroEnvironmentType, EnvironmentConfigurationProvider) as IUpdatesController;
                // The configured interval sets the delay between connection attempts to the update
                // service.
                updateController?.StartCommunicationWithUpdateService(hubClientConnection, ConfigurationHelper.MilisecondsBetweenUpdateServiceConnectionAttempts);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Order on the background task: build the factory and its interface mappings, read the POS
        /// identity, notify the POS main controller, load the POS and its parameter, and initialize
        /// the station controllers only when the parameter is on. Any failure ends the sequence and
        /// is logged.
        /// </summary>
        private void AutomaticallyConnectToFDCControllerIfNecessary()
        {
            Task.Run(async () =>
            {
                try
                {
                    var factory = await Factory.Factory.CreateAsync().ConfigureAwait(false);
                    // The interface-to-class mapping is read for this environment and applied to
                    // the factory just created.
                    var factoryConfig = await EnvironmentConfigurationProvider.GetFactoryInterfaceToInstanceDataMapping(LanbetroEnvironmentType, factory).ConfigureAwait(false);
                    try
                    {
                        ((IFactoryManagement)factory).AddOrUpdateInterfaceToClassMapping(factoryConfig);
                    }
                    catch (Exception ex)
                    {
                        // A failed mapping ends the automatic connection; the outer catch logs it
                        // to the supply-sale logger.
                        throw new GenericErrorException("La factoría no se ha podido crear correctamente, no se conectará al controlador de estación de servicio automáticamente", ex);
                    }
                    string configurationFileName = ConfigurationHelper.DefaultQuaneNixConfigurationFullFileName;
                    string identity;
                    try
                    {
                        // Reads the Identity property from the default configuration file; the POS
                        // id is derived from this value below.
                        identity = await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(configurationFileName, "Identity").ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        throw new GenericErrorException("No se ha podido recuperar correctamente la identidad del TPV", ex);
                    }
                    // The POS main controller is told about the start, with the identity, before
                    // the station controllers are considered.
                    await (POSMainController.InstanceByEnvironment(LanbetroEnvironmentType, EnvironmentConfigurationProvider)?.POSApplicationStarting(identity)).ConfigureAwait(false);
                    var posBC = factory.CreateInstanceFromInterface<IPosBC>();
                    var securityBC = factory.CreateInstanceFromInterface<ISecurityBC>();
                    // The identity is turned into a POS id, which loads the POS whose
                    // configuration parameter decides the next step.
                    var posId = securityBC.GetPosIdFromIdentity(identity);
                    var corePOS = await posBC.GetPOSById(posId).ConfigureAwait(false);
                    var configurationParameter = await posBC.GetConfigurationParameterByType(corePOS, ConfigurationParameterType.ForceAutomaticSaleForSuppliesService).ConfigureAwait(false);
                    // Example: "TRUE" or "true" enables initialization because that comparison
                    // ignores case, and "1" must match exactly; "yes", "0", blank or whitespace do
                    // not.
                    if (!string.IsNullOrWhiteSpace(configurationParameter.MeaningfulStringValue) &&
                        (configurationParameter.MeaningfulStringValue.Equals("true", StringComparison.InvariantCultureIgnoreCase) || configurationParameter.MeaningfulStringValue.Equals("1")))
                    {
                        AutomaticSaleForSupplyLogger?.LogInfo("Se va a inicializar automáticamente el controlador de estaciones de servicio.");
                        // The two controllers are handled independently: a missing one is logged
                        // as a failure and the other is still tried.
                        var controller = PSSController.InstanceByEnvironment(LanbetroEnvironmentType, EnvironmentConfigurationProvider);
                        if (controller != null)
                        {
                            // Handlers are attached before Initialize so that state changes raised
                            // during initialization are logged.
                            controller.ConnectionStateChanged += OnController_ConnectionStateChanged;
                            controller.InitializeStateChanged += OnController_InitializeStateChanged;                        
                            controller.Initialize();
                        }
                        else
                        {
                            Logger?.LogFail("No se ha podido recuperar una instancia de IPSSController para el entorno " + LanbetroEnvironmentType.ToString());
                        }
                        var controllerMX = PSSControllerMX.InstanceByEnvironment(LanbetroEnvironmentType, EnvironmentConfigurationProvider);
                        if (controllerMX != null)
                        {                        
                            controllerMX.ConnectionStateChanged += OnController_ConnectionStateChangedMX;
                            controllerMX.InitializeStateChanged += OnController_InitializeStateChangedMX;                        
                            controllerMX.Initialize();
                        }
                        else
                        {
                            Logger?.LogFail("No se ha podido recuperar una instancia de IPSSController para el entorno " + LanbetroEnvironmentType.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    AutomaticSaleForSupplyLogger?.LogError(ex);
                }
            });
        }

        /// <summary>
        /// Called from the constructor; sets the Windows service name from configuration.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = ConfigurationHelper.ServiceName;
        }

        #endregion Métodos Privados
    }
}
