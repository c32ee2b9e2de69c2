using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using QuaneNix.Logging;
using Xunit;

namespace QuaneNix.Daemon.DesktopExecution.Tests
{
    [Collection("Serial")]
    public class LoggingTests : IDisposable
    {
        #region Setup

        private const string LogFolder = @"C:\QuaneNix\Logs\";

        private readonly string previousDirectory = Directory.GetCurrentDirectory();

        private readonly string workDirectory = Path.Combine(Path.GetTempPath(), "LoggingTests_" + Guid.NewGuid().ToString("N"));

        public LoggingTests()
        {
            Directory.CreateDirectory(workDirectory);
            Directory.SetCurrentDirectory(workDirectory);
        }

        public void Dispose()
        {
            LogManager.Close().Wait();
            Directory.SetCurrentDirectory(previousDirectory);
            try { Directory.Delete(workDirectory, true); } catch { }
        }

        private static string Read(string path) => File.Exists(path) ? File.ReadAllText(path) : string.Empty;

        private static LogManagerConfigurationLogger Node(LogLevelType[] levels, string appender, bool additivity = true) =>
            new LogManagerConfigurationLogger { Type = typeof(Logger), OwnLogLevelList = levels, OwnAppenderNameList = new[] { appender }, IsAppendersAdditivityActivated = additivity };

        private static LogManagerConfigurationAppender Appender(string path, long maximumSize = 0, bool compress = false) =>
            new LogManagerConfigurationAppender
            {
                Type = typeof(AppenderRollingFile),
                Configuration = new AppenderConfigurationRollingFile
                {
                    FullFilePath = path,
                    Layout = new LayoutPredefinedFullInformation("render error"),
                    MaximumFileSizeInBytes = maximumSize,
                    RollBackupsDirectoryFullPath = "backup",
                    MaximumAmountRollBackups = 2,
                    MustCompressBackup = compress
                }
            };

        #endregion

        #region Tests

        [Fact]
        public async Task DefaultConfiguration_WritesOwnAndInheritedAppenders_AndRootForOtherLoggers()
        {
            await LogManager.Configure(await ConfigurationHelper.GetDefaultLogManagerConfiguration());

            LogManager.GetLogger("QuaneNix.Daemon.DesktopExecution.CydeRel").LogInfo("lifecycle-line");
            LogManager.GetLogger("Some.Other.Name").LogInfo("other-line");
            await LogManager.Close();

            Assert.Null(LogManager.GetLogger("Some.Other.Name"));
            string lifeCycle = Read(LogFolder + "QuaneNix_LifeCycleLog.txt");
            string defaultLog = Read(LogFolder + "QuaneNix_DefaultLog.txt");
            Assert.Contains("lifecycle-line", lifeCycle);
            Assert.Contains("lifecycle-line", defaultLog);
            Assert.Contains("other-line", defaultLog);
            Assert.DoesNotContain("other-line", lifeCycle);
        }

        [Fact]
        public async Task Levels_AreCheckedOnTheResolvedLogger_AndAdditivityStopsWhereDisabled()
        {
            await LogManager.Configure(new LogManagerConfiguration
            {
                RootLoggerConfiguration = Node(new[] { LogLevelType.Error }, "Root"),
                OtherLoggerConfigurationDictionary = new Dictionary<string, LogManagerConfigurationLogger>
                {
                    { "A", Node(new[] { LogLevelType.Fatal }, "Mid", additivity: false) },
                    { "A.B", Node(new[] { LogLevelType.Info }, "Own") }
                },
                AppenderConfigurationDictionary = new Dictionary<string, LogManagerConfigurationAppender>
                {
                    { "Root", Appender("root.txt") }, { "Mid", Appender("mid.txt") }, { "Own", Appender("own.txt") }
                }
            });

            LogManager.GetLogger("A.B.C").LogInfo("info-line");
            LogManager.GetLogger("A.B.C").LogError("error-line");
            LogManager.GetLogger("Z").LogInfo("root-info");
            LogManager.GetLogger("Z").LogError("root-error");
            await LogManager.Close();

            Assert.Contains("info-line", Read("own.txt"));
            Assert.Contains("info-line", Read("mid.txt"));
            Assert.DoesNotContain("info-line", Read("root.txt"));
            Assert.DoesNotContain("error-line", Read("own.txt") + Read("mid.txt") + Read("root.txt"));
            Assert.DoesNotContain("root-info", Read("root.txt"));
            Assert.Contains("root-error", Read("root.txt"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task Rolling_MovesFileToBackupFolder_KeepingTheMaximum(bool compress)
        {
            await LogManager.Configure(new LogManagerConfiguration
            {
                RootLoggerConfiguration = Node(new[] { LogLevelType.Info }, "Roll"),
                AppenderConfigurationDictionary = new Dictionary<string, LogManagerConfigurationAppender> { { "Roll", Appender("roll.txt", 300, compress) } }
            });

            for (int i = 0; i < 20; i++)
                LogManager.GetLogger("Roll").LogInfo("line " + i + new string('x', 100));
            await LogManager.Close();

            string[] backups = Directory.GetFiles("backup");
            Assert.Equal(2, backups.Length);
            Assert.True(new FileInfo("roll.txt").Length <= 300);
            Assert.All(backups, x => Assert.Equal(compress, x.EndsWith(".txt.gz")));
            using (Stream stream = File.OpenRead(backups[0]))
            using (StreamReader reader = new StreamReader(compress ? new GZipStream(stream, CompressionMode.Decompress) : stream))
                Assert.Contains("line ", reader.ReadToEnd());
        }

        [Fact]
        public async Task SensitiveDataFilter_RefusesOrdinaryEvents()
        {
            await LogManager.Configure(await ConfigurationHelper.GetDefaultLogManagerConfiguration());

            LogManager.GetLogger("QuaneNix.Connector.FDC.DOMSSockets").LogInfo("doms-line");
            await LogManager.Close();

            Assert.Contains("doms-line", Read(LogFolder + "Connector.FDC.DOMSSockets.txt"));
            Assert.DoesNotContain("doms-line", Read(LogFolder + "Connector.FDC.DOMSSockets.DEBUG.txt"));
        }

        #endregion
    }
}
