namespace QuaneNix.Core.Common
{
    /// <summary>
    /// Configuración común del núcleo
    /// </summary>
    public static class ConfigurationHelper
    {
        /// <summary>
        /// Nombre del logger de depuración de promociones
        /// </summary>
        public static string PromotionsDebugLoggerName
        {
            get { return "QuaneNix.Core.PromotionsDebug"; }
        }

        /// <summary>
        /// Archivo con los datos locales de los TPV
        /// </summary>
        public static string LocalDataFullFileName
        {
            get { return @"C:\QuaneNix\Data\QuaneNix_LocalData.json"; }
        }
    }
}
