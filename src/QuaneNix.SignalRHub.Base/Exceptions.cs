using System;

namespace QuaneNix.SignalRHub.Base
{
    /// <summary>
    /// Error de validación en una conexión con un hub
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(Exception innerException) : base(innerException?.Message, innerException)
        {
        }
    }

    /// <summary>
    /// Error genérico en una conexión con un hub
    /// </summary>
    public class GenericErrorException : Exception
    {
        public GenericErrorException(Exception innerException) : base(innerException?.Message, innerException)
        {
        }
    }
}
