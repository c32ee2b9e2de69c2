using QuaneNix.Core.Interface;

namespace QuaneNix.Core.Common
{
    /// <summary>
    /// Validaciones comunes
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// Lanza ValidationException si el valor es nulo, vacío o sólo espacios
        /// </summary>
        public static void ValidateStringNotNullOrWhiteSpace(string value, string name)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ValidationException("El valor de " + name + " no puede ser nulo ni vacío");
            }
        }
    }
}
