using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace QuaneNix.Logging
{
    /// <summary>
    /// Destino de los eventos de log
    /// </summary>
    internal interface IAppender
    {
        void Initialize(object configuration);

        void Append(LogEvent logEvent);

        void Close();
    }

    /// <summary>
    /// Configuración del appender de fichero con copias de respaldo
    /// </summary>
    public class AppenderConfigurationRollingFile
    {
        /// <summary>
        /// Ruta completa del fichero de log
        /// </summary>
        public string FullFilePath { get; set; }

        /// <summary>
        /// Formato de cada evento
        /// </summary>
        public Layout Layout { get; set; }

        /// <summary>
        /// Tamaño que no debe superar el fichero antes de pasar a copia de respaldo (0: sin límite)
        /// </summary>
        public long MaximumFileSizeInBytes { get; set; }

        /// <summary>
        /// Carpeta de las copias de respaldo
        /// </summary>
        public string RollBackupsDirectoryFullPath { get; set; }

        /// <summary>
        /// Número máximo de copias de respaldo que se conservan de este fichero
        /// </summary>
        public int MaximumAmountRollBackups { get; set; }

        /// <summary>
        /// Indica si las copias se comprimen con gzip
        /// </summary>
        public bool MustCompressBackup { get; set; }

        /// <summary>
        /// Primer filtro de la cadena; sin filtro se aceptan todos los eventos
        /// </summary>
        public Filter FilterHead { get; set; }
    }

    /// <summary>
    /// Clase encargada de escribir los eventos en un fichero que pasa a copia de respaldo al llegar a su tamaño máximo
    /// </summary>
    public sealed class AppenderRollingFile : IAppender
    {
        #region Private properties

        private static readonly Encoding FileEncoding = new UTF8Encoding(false);

        private readonly object syncRoot = new object();

        private AppenderConfigurationRollingFile configuration;

        private bool isClosed;

        #endregion

        #region IAppender

        void IAppender.Initialize(object configuration)
        {
            this.configuration = configuration as AppenderConfigurationRollingFile;
            if (string.IsNullOrWhiteSpace(this.configuration?.FullFilePath))
                throw new ArgumentException("Se necesita una AppenderConfigurationRollingFile con FullFilePath", nameof(configuration));
        }

        void IAppender.Append(LogEvent logEvent)
        {
            try
            {
                lock (syncRoot)
                {
                    if (isClosed || configuration.FilterHead?.IsAccepted(logEvent) == false)
                        return;
                    string text = (configuration.Layout ?? new LayoutPredefinedFullInformation(string.Empty)).Render(logEvent);
                    byte[] buffer = FileEncoding.GetBytes(text + Environment.NewLine);
                    string filePath = configuration.FullFilePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                    FileInfo file = new FileInfo(filePath);
                    if (configuration.MaximumFileSizeInBytes > 0 && file.Exists && file.Length > 0
                        && file.Length + buffer.Length > configuration.MaximumFileSizeInBytes)
                        Roll(filePath);
                    using (FileStream stream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        stream.Write(buffer, 0, buffer.Length);
                }
            }
            catch
            {
                // Un fallo del appender nunca llega al llamante
            }
        }

        void IAppender.Close()
        {
            lock (syncRoot)
                isClosed = true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Mueve el fichero (comprimido si se pide) a la carpeta de respaldo con nombre
        /// fichero_yyyyMMddHHmmssfff[_n].ext[.gz] y borra las copias más antiguas de ese fichero
        /// </summary>
        private void Roll(string filePath)
        {
            string directory = configuration.RollBackupsDirectoryFullPath;
            if (string.IsNullOrEmpty(directory))
                directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            Directory.CreateDirectory(directory);
            string baseName = Path.GetFileNameWithoutExtension(filePath) + "_";
            string extension = Path.GetExtension(filePath);
            string suffix = extension + (configuration.MustCompressBackup ? ".gz" : string.Empty);
            string stamp = DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
            string backupPath = Path.Combine(directory, baseName + stamp + suffix);
            for (int i = 1; File.Exists(backupPath); i++)
                backupPath = Path.Combine(directory, baseName + stamp + "_" + i + suffix);

            if (configuration.MustCompressBackup)
            {
                using (FileStream source = File.OpenRead(filePath))
                using (GZipStream target = new GZipStream(new FileStream(backupPath, FileMode.CreateNew), CompressionMode.Compress))
                    source.CopyTo(target);
                File.Delete(filePath);
            }
            else
            {
                File.Move(filePath, backupPath);
            }

            Regex pattern = new Regex("^" + Regex.Escape(baseName) + @"(\d{17})(?:_(\d+))?" + Regex.Escape(extension) + @"(?:\.gz)?$");
            string[] backups = Directory.GetFiles(directory)
                .Select(x => new { FullPath = x, Match = pattern.Match(Path.GetFileName(x)) })
                .Where(x => x.Match.Success)
                .OrderBy(x => x.Match.Groups[1].Value, StringComparer.Ordinal)
                .ThenBy(x => x.Match.Groups[2].Value.PadLeft(10, '0'), StringComparer.Ordinal)
                .Select(x => x.FullPath)
                .ToArray();
            foreach (string backup in backups.Take(backups.Length - Math.Max(0, configuration.MaximumAmountRollBackups)))
                File.Delete(backup);
        }

        #endregion
    }
}
