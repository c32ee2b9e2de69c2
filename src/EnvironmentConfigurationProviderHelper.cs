/*
 * Chooses the environment configuration provider the daemon uses. Two properties of the default
 * configuration file name an assembly file and a class inside it. Only when both are present is
 * that assembly loaded and the class looked up; otherwise the desktop
 * EnvironmentConfigurationProvider type is kept. GetEnvironmentConfigurationProviderConfigurated
 * then creates an instance of the resolved type and falls back to a new desktop provider on any
 * failure, so callers always get a provider. Problems are logged at info level rather than thrown.
 */
using QuaneNix.EnvironmentConfigurationProvider.Desktop;
using QuaneNix.EnvironmentConfigurationProvider.Interface;
using QuaneNix.Logging;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace QuaneNix.Daemon.DesktopExecution
{
    using EnvironmentConfigurationProvider = QuaneNix.EnvironmentConfigurationProvider.Desktop.EnvironmentConfigurationProvider;

    public static class EnvironmentConfigurationProviderHelper
    {
        /// <summary>
        /// Every call goes through ?., so a null logger only skips the message.
        /// </summary>
        private static ILogger Logger { get; } = LogManager.GetLogger(typeof(EnvironmentConfigurationProviderHelper));

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor on the configured
        /// class. A class without one also ends in the desktop-provider fallback.
        /// </summary>
        public static async Task<IEnvironmentConfigurationProvider> GetEnvironmentConfigurationProviderConfigurated()
        {
            IEnvironmentConfigurationProvider environmentConfigurationProvider;
            try
            {
                // Activator.CreateInstance throws on a null type, and the cast throws for a type
                // that does not implement the interface; both reach the fallback below.
                environmentConfigurationProvider = (IEnvironmentConfigurationProvider)Activator.CreateInstance(await GetTypeFromAssemblyEnviromentConfigurationProviderConfigured().ConfigureAwait(false));
            }
            catch (Exception)
            {
                Logger?.LogInfo("Could not be instantiate assembly environment provider, we use a instance of environment configuration desktop provider");

                environmentConfigurationProvider = new EnvironmentConfigurationProvider();
            }

            return environmentConfigurationProvider;
        }

        /// <summary>
        /// Starts with the desktop provider type and replaces it only in the branch where both
        /// properties are non-null. A missing configuration file or unreadable JSON reaches the
        /// general handler below and leaves the default in place.
        /// </summary>
        public static async Task<Type> GetTypeFromAssemblyEnviromentConfigurationProviderConfigured()
        {
            Type environmentConfigurationProviderType = typeof(EnvironmentConfigurationProvider);

            try
            {
                // Both start as null so that a swallowed PropertyNotExistsException leaves them
                // null. A property whose JSON value is null gives null as well, so it counts as
                // absent.
                string enviromentConfigurationProviderAssemblyFile = null;
                string enviromentConfigurationProviderQualifiedClassName = null;

                try
                {
                    enviromentConfigurationProviderAssemblyFile = await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(ConfigurationHelper.DefaultQuaneNixConfigurationFullFileName, ConfigurationHelper.EnviromentConfigurationProviderAssemblyFile).ConfigureAwait(false);
                }
                catch (PropertyNotExistsException)
                {
                }

                try
                {
                    enviromentConfigurationProviderQualifiedClassName = await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(ConfigurationHelper.DefaultQuaneNixConfigurationFullFileName, ConfigurationHelper.EnviromentConfigurationProviderQualifiedClassName).ConfigureAwait(false);
                }
                catch (PropertyNotExistsException)
                {
                }

                if (enviromentConfigurationProviderAssemblyFile == null && enviromentConfigurationProviderQualifiedClassName == null)
                {
                    // Si no está el parámetro, pues no nos apuntamos nada porque no se está usando un proveedor de entorno.
                }
                else if (enviromentConfigurationProviderAssemblyFile == null && enviromentConfigurationProviderQualifiedClassName != null)
                {
                    Logger?.LogInfo(ConfigurationHelper.EnviromentConfigurationProviderAssemblyFile + " property cannot be obtained, we use environment configuration desktop provider");
                }
                else if (enviromentConfigurationProviderAssemblyFile != null && enviromentConfigurationProviderQualifiedClassName == null)
                {
                    Logger?.LogInfo(ConfigurationHelper.EnviromentConfigurationProviderQualifiedClassName + " property cannot be obtained, we use environment configuration desktop provider");
                }
                else
                {
                    // The assembly path is resolved against the entry assembly's directory, not
                    // the process working directory.
                    string basePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    string fullFilePath = GetFullFilePath(basePath, enviromentConfigurationProviderAssemblyFile);
                    // A FileLoadException gets its own log message. Any other failure here, for
                    // example a file that is not found, is logged by the general handler.
                    Assembly asm = Assembly.LoadFile(fullFilePath);
                    // Assembly.GetType returns null when the class name is not in the assembly.
                    // That null is returned to the caller, where instance creation then falls
                    // back.
                    environmentConfigurationProviderType = asm.GetType(enviromentConfigurationProviderQualifiedClassName);
                }
            }
            catch (System.IO.FileLoadException ex)
            {
                Logger?.LogInfo("Environment configuration provider assembly file not exists, we use environment configuration desktop provider, " + ex?.ToString());
            }
            catch (Exception ex)
            {
                Logger?.LogInfo("Configured environment cannot be obtained, we use environment configuration desktop provider, " + ex?.ToString());
            }

            return environmentConfigurationProviderType;
        }

        /// <summary>
        /// Builds a full path under basePath. For a relative path, "lib\Env.dll" with basePath
        /// "C:\app" gives "C:\app\lib\Env.dll". For an absolute path such as "D:\x\Env.dll",
        /// Path.Combine returns the rooted second argument unchanged. Any exception is rethrown as
        /// GenericErrorException.
        /// </summary>
        private static string GetFullFilePath(string basePath, string relativeOrAbsoluteFilePath)
        {
            string fullFilePath;

            try
            {
                // A leading backslash would make Path.Combine drop basePath, so empty segments are
                // removed first. "\lib\\Env.dll" becomes "lib\Env.dll".
                if (relativeOrAbsoluteFilePath.StartsWith("\\"))
                {
                    var parts = relativeOrAbsoluteFilePath.Split('\\').Where(x => x != "");
                    relativeOrAbsoluteFilePath = string.Join("\\", parts);
                }

                if (Directory.Exists(Path.Combine(basePath, Path.GetDirectoryName(relativeOrAbsoluteFilePath))))
                {
                    fullFilePath = Path.Combine(Path.Combine(basePath, Path.GetDirectoryName(relativeOrAbsoluteFilePath)), Path.GetFileName(relativeOrAbsoluteFilePath));
                }
                else
                {
                    fullFilePath = Path.Combine(basePath, relativeOrAbsoluteFilePath);
                }
            }
            catch (Exception)
            {
                throw new GenericErrorException();
            }

            return fullFilePath;
        }
    }
}
