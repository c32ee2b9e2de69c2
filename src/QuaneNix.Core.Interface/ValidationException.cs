using System;

namespace QuaneNix.Core.Interface
{
    /// <summary>
    /// Error de validación de un valor
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}
