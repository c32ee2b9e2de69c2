/*
 * Answers POS queries from the local data file, read again on every call, wrapping results in
 * completed tasks.
 */
using QuaneNix.Core.Interface;
using System.Linq;
using System.Threading.Tasks;

namespace QuaneNix.Core.BC
{
    /// <summary>
    /// Lógica de negocio de los TPV sobre los datos locales
    /// </summary>
    public class PosBC : IPosBC
    {
        public Task<POS> GetPOSById(string posId)
        {
            // The lookup runs before Task.FromResult, so a missing POS throws directly from the
            // call.
            return Task.FromResult(LocalDataHelper.GetPOS(x => x.Id == posId, "el identificador " + posId));
        }

        public Task<ConfigurationParameter> GetConfigurationParameterByType(POS pos, ConfigurationParameterType type)
        {
            // A null parameter list counts as no match; among duplicates the first wins.
            var configurationParameter = pos.ConfigurationParameterList?.FirstOrDefault(x => x.Type == type);
            if (configurationParameter == null)
            {
                throw new ValidationException("El TPV " + pos.Id + " no tiene el parámetro de configuración " + type.ToString());
            }
            return Task.FromResult(configurationParameter);
        }
    }
}
