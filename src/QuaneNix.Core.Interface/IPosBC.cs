using System.Threading.Tasks;

namespace QuaneNix.Core.Interface
{
    /// <summary>
    /// Lógica de negocio de los TPV
    /// </summary>
    public interface IPosBC
    {
        /// <summary>
        /// Devuelve el TPV con el identificador indicado
        /// </summary>
        Task<POS> GetPOSById(string posId);

        /// <summary>
        /// Devuelve el parámetro de configuración del TPV del tipo indicado
        /// </summary>
        Task<ConfigurationParameter> GetConfigurationParameterByType(POS pos, ConfigurationParameterType type);
    }
}
