/*
 * Tests the settings layer: reading and writing values in the JSON settings file, turning a trace
 * level name into log levels, picking the environment configuration provider from the settings
 * with a desktop fallback, building objects through the factory, and the service installer. Each
 * file-based test wraps its work in a TestEnvironment, which writes the settings JSON and changes
 * the process working directory until it is disposed. The "Serial" collection keeps these tests
 * from overlapping with other tests that use the same paths and working directory.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using QuaneNix.Core.Interface;
using QuaneNix.EnvironmentConfigurationProvider.Interface;
using QuaneNix.Factory;
using Xunit;

namespace QuaneNix.Daemon.DesktopExecution.Tests
{
    using DesktopProvider = QuaneNix.EnvironmentConfigurationProvider.Desktop.EnvironmentConfigurationProvider;

    /// <summary>
    /// Gives the configured-assembly tests a real type in this test assembly that implements the
    /// provider interface, so ProviderSettings can point at it by full name.
    /// </summary>
    public class FakeEnvironmentConfigurationProvider : IEnvironmentConfigurationProvider
    {
        public Task<IDictionary<Type, Type>> GetFactoryInterfaceToInstanceDataMapping(LanbetroEnvironmentType environmentType, IFactory factory)
        {
            // An empty mapping is enough because the tests only check that the type is found, not
            // what it registers.
            return Task.FromResult<IDictionary<Type, Type>>(new Dictionary<Type, Type>());
        }
    }

    [Collection("Serial")]
    public class SettingsTests
    {
        /// <summary>
        /// Matches the path TestEnvironment writes the settings to, because Path.Combine returns
        /// its second argument unchanged when that argument is rooted.
        /// </summary>
        private const string SettingsFile = @"C:\dist\tpv.config.json";

        /// <summary>
        /// Builds settings JSON that names this test assembly and a class in it; backslashes are
        /// doubled so the JSON string decodes back to the real path, so C:\a\b.dll is written as
        /// C:\\a\\b.dll.
        /// </summary>
        private static string ProviderSettings(string className)
        {
            string assembly = typeof(FakeEnvironmentConfigurationProvider).Assembly.Location.Replace("\\", "\\\\");
            return "{\"EnviromentConfigurationProviderAssemblyFile\":\"" + assembly + "\",\"EnviromentConfigurationProviderQualifiedClassName\":\"" + className + "\"}";
        }

        [Fact]
        public async Task JsonFileReadsWritesAndReportsMissing()
        {
            using (new TestEnvironment("{\"Identity\":\"TPV-1\",\"Empty\":null}"))
            {
                // Asking for "identity" finds the "Identity" property, so the property lookup
                // ignores case.
                Assert.Equal("TPV-1", await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(SettingsFile, "identity"));
                // A property that exists with a JSON null gives null, while a missing property
                // throws, so callers can tell the two apart.
                Assert.Null(await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(SettingsFile, "Empty"));
                await Assert.ThrowsAsync<PropertyNotExistsException>(() => JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(SettingsFile, "Other"));
                // The relative name resolves against the test root, which holds no such file.
                await Assert.ThrowsAsync<FileNotExistsException>(() => JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile("none.json", "Identity"));

                // Adds a property the file did not have, with the last argument set to true; the
                // next read checks that existing properties survive the rewrite.
                JsonConfigurationFileHelper.SetPropertyValueToConfigurationfile(SettingsFile, "Other", "42", true);
                Assert.Equal("42", await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(SettingsFile, "Other"));
                Assert.Equal("TPV-1", await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(SettingsFile, "Identity"));

                // UTF8Encoding(true) writes a byte order mark, so this checks that the reader
                // handles the mark and non-ASCII text.
                System.IO.File.WriteAllText(SettingsFile, "{\"Identity\":\"TPV-Ñandú\"}", new System.Text.UTF8Encoding(true));
                Assert.Equal("TPV-Ñandú", await JsonConfigurationFileHelper.GetProperyValueFromConfigurationfile(SettingsFile, "Identity"));
            }
        }

        [Theory]
        [InlineData("ERROR", "Error")]
        [InlineData("WARNING", "Warning,Error")]
        [InlineData("DEBUG", "Warning,Error,Debug")]
        [InlineData("ALLINFO", "Warning,Error,Debug,UserInfo,TechnicalInfo,Http")]
        public void TraceLogLevelGivesItsLevels(string traceLogLevel, string expected)
        {
            // Levels add up as the name gets more verbose, so "WARNING" gives Warning then Error.
            // The values are compared as ints and in order, so the helper must return them in
            // exactly this order.
            Assert.Equal(expected.Split(',').Select(x => (int)Enum.Parse(typeof(QuaneNix.Logging.LogLevelType), x)), FormatHelper.FormatTraceLogLevelToLogLevelTypeList(traceLogLevel).Select(x => (int)x));
        }

        [Fact]
        public void TraceLogLevelRejectsUnknownAndNull()
        {
            // "INFO" is refused even though UserInfo and TechnicalInfo exist, so only the four
            // names above are accepted.
            Assert.Throws<ValidationException>(() => FormatHelper.FormatTraceLogLevelToLogLevelTypeList("INFO"));
            Assert.Throws<ValidationException>(() => FormatHelper.FormatTraceLogLevelToLogLevelTypeList(null));
        }

        [Fact]
        public async Task ProviderIsDesktopWithoutSettings()
        {
            using (new TestEnvironment())
            {
                // With no settings file at all, the helper falls back to the desktop provider
                // instead of failing.
                Assert.IsType<DesktopProvider>(await EnvironmentConfigurationProviderHelper.GetEnvironmentConfigurationProviderConfigurated());
            }
        }

        [Fact]
        public async Task ProviderTypeComesFromConfiguredAssembly()
        {
            using (new TestEnvironment(ProviderSettings(typeof(FakeEnvironmentConfigurationProvider).FullName)))
            {
                // Loads the type from the assembly file and class name in the settings; only its
                // full name is compared.
                Type type = await EnvironmentConfigurationProviderHelper.GetTypeFromAssemblyEnviromentConfigurationProviderConfigured();
                Assert.Equal(typeof(FakeEnvironmentConfigurationProvider).FullName, type.FullName);
            }
        }

        [Fact]
        public async Task ProviderFallsBackToDesktopForUnknownClass()
        {
            using (new TestEnvironment(ProviderSettings("No.Such.Provider")))
            {
                // A class name that the assembly does not contain also falls back to the desktop
                // provider.
                Assert.IsType<DesktopProvider>(await EnvironmentConfigurationProviderHelper.GetEnvironmentConfigurationProviderConfigurated());
            }
        }

        [Fact]
        public async Task FactoryCreatesMappedClassesOnly()
        {
            // Builds a factory, loads the desktop mapping for the Standard environment and
            // registers it through IFactoryManagement, so the factory must implement that
            // interface or the cast throws.
            IFactory factory = await QuaneNix.Factory.Factory.CreateAsync();
            var mapping = await new DesktopProvider().GetFactoryInterfaceToInstanceDataMapping(LanbetroEnvironmentType.Standard, factory);
            ((IFactoryManagement)factory).AddOrUpdateInterfaceToClassMapping(mapping);

            Assert.Equal("QuaneNix.Core.BC.PosBC", factory.CreateInstanceFromInterface<IPosBC>().GetType().FullName);
            // The provider interface is not in the mapping, so asking the factory for it throws
            // instead of returning null.
            Assert.Throws<QuaneNix.Factory.GenericErrorException>(() => factory.CreateInstanceFromInterface<IEnvironmentConfigurationProvider>());
        }

        [Fact]
        public void InstallerRunsServiceCydeRelAsLocalSystem()
        {
            using (var installer = new ProjectInstaller())
            {
                Installer[] installers = installer.Installers.Cast<Installer>().ToArray();
                // Single() also checks that there is exactly one process installer and one service
                // installer.
                Assert.Equal(ServiceAccount.LocalSystem, installers.OfType<ServiceProcessInstaller>().Single().Account);
                Assert.Equal("CydeRel", installers.OfType<ServiceInstaller>().Single().ServiceName);
            }
        }
    }
}
