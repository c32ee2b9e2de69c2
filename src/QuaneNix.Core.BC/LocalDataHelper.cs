using QuaneNix.Core.Common;
using QuaneNix.Core.Interface;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace QuaneNix.Core.BC
{
    /// <summary>
    /// Lectura de los datos locales de los TPV
    /// </summary>
    internal static class LocalDataHelper
    {
        private class LocalData
        {
            public IList<POS> POSList { get; set; } = new List<POS>();
        }

        /// <summary>
        /// Devuelve los TPV del archivo de datos locales
        /// </summary>
        internal static IList<POS> GetPOSList()
        {
            string fileContent = File.ReadAllText(ConfigurationHelper.LocalDataFullFileName);
            return JsonConvert.DeserializeObject<LocalData>(fileContent)?.POSList ?? new List<POS>();
        }

        /// <summary>
        /// Devuelve el TPV que cumple la condición, o lanza ValidationException si no hay ninguno
        /// </summary>
        internal static POS GetPOS(Func<POS, bool> predicate, string description)
        {
            var pos = GetPOSList().FirstOrDefault(predicate);
            if (pos == null)
            {
                throw new ValidationException("No existe ningún TPV con " + description + " en " + ConfigurationHelper.LocalDataFullFileName);
            }
            return pos;
        }
    }
}
