using System.Collections.Generic;

namespace QuaneNix.Core.Interface
{
    /// <summary>
    /// Tipos de parámetro de configuración de un TPV
    /// </summary>
    public enum ConfigurationParameterType
    {
        ForceAutomaticSaleForSuppliesService
    }

    /// <summary>
    /// Parámetro de configuración de un TPV
    /// </summary>
    public class ConfigurationParameter
    {
        public ConfigurationParameterType Type { get; set; }

        public string MeaningfulStringValue { get; set; }
    }

    /// <summary>
    /// Terminal punto de venta
    /// </summary>
    public class POS
    {
        public string Id { get; set; }

        public string Identity { get; set; }

        public IList<ConfigurationParameter> ConfigurationParameterList { get; set; } = new List<ConfigurationParameter>();
    }
}
