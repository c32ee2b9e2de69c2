/*
 * Gives each test a throwaway working directory holding the files the daemon reads, and turns off
 * parallel test runs so that the process-wide working directory and fixed file paths are never
 * shared by two tests at once. The constructor writes the files and makes Root current. Dispose
 * puts the old directory back and then removes Root.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaneNix.Daemon.DesktopExecution.Tests
{
    [CollectionDefinition("Serial", DisableParallelization = true)]
    public class SerialCollection
    {
    }

    /// <summary>
    /// A fresh working directory laid out as the start command lays out run/, made current while
    /// the test runs.
    /// </summary>
    internal sealed class TestEnvironment : IDisposable
    {
        /// <summary>
        /// Captured as the object is built, before the constructor changes the current directory,
        /// so Dispose can restore it.
        /// </summary>
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();

        /// <summary>
        /// The Guid in "N" format is 32 hex digits without hyphens, which gives each instance its
        /// own folder name.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "CydeRel.Tests." + Guid.NewGuid().ToString("N"));

        public TestEnvironment(string settingsJson = null, string forceAutomaticSaleForSupplies = null)
        {
            Directory.CreateDirectory(Path.Combine(Root, @"C:\dist"));
            File.WriteAllText(Path.Combine(Root, @"C:\dist", "index.html"), "<html></html>");
            // A null argument means the test wants that file absent, so the missing-file paths can
            // be tested.
            if (settingsJson != null)
            {
                File.WriteAllText(Path.Combine(Root, @"C:\dist\tpv.config.json"), settingsJson);
            }
            if (forceAutomaticSaleForSupplies != null)
            {
                File.WriteAllText(Path.Combine(Root, @"C:\QuaneNix\Data\QuaneNix_LocalData.json"),
                    "{\"POSList\":[{\"Id\":\"7\",\"Identity\":\"TPV-TEST\",\"ConfigurationParameterList\":[{\"Type\":\"ForceAutomaticSaleForSuppliesService\",\"MeaningfulStringValue\":\"" + forceAutomaticSaleForSupplies + "\"}]}]}");
            }
            Directory.SetCurrentDirectory(Root);
        }

        public string Read(string fileName)
        {
            string fullFileName = Path.Combine(Root, fileName);
            // Returns an empty string instead of throwing when the file is absent, so callers
            // cannot tell a missing file from an empty one.
            if (!File.Exists(fullFileName))
            {
                return string.Empty;
            }
            // The wide sharing mode lets the file be read while another writer still holds it open
            // or is deleting it.
            using (var stream = new FileStream(fullFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            // Runs before the delete because Windows will not remove a directory that is the
            // process's current directory.
            Directory.SetCurrentDirectory(_previousDirectory);
            try
            {
                // Cleanup errors are swallowed so a locked file cannot fail a test that already
                // passed.
                Directory.Delete(Root, true);
            }
            catch
            {
            }
        }
    }
}
