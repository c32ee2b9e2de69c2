using System;

namespace QuaneNix.Daemon.DesktopExecution
{
    /// <summary>
    /// Error genérico del servicio
    /// </summary>
    public class GenericErrorException : Exception
    {
        public GenericErrorException()
        {
        }

        public GenericErrorException(string message) : base(message)
        {
        }

        public GenericErrorException(Exception innerException) : base(innerException?.Message, innerException)
        {
        }

        public GenericErrorException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Error de validación de un valor
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Error construyendo la configuración
    /// </summary>
    public class ConfigurationException : Exception
    {
        public ConfigurationException(Exception innerException) : base(innerException?.Message, innerException)
        {
        }
    }

    /// <summary>
    /// La propiedad no existe en el archivo de configuración
    /// </summary>
    public class PropertyNotExistsException : Exception
    {
        public PropertyNotExistsException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// El archivo de configuración no existe
    /// </summary>
    public class FileNotExistsException : Exception
    {
        public FileNotExistsException(string message) : base(message)
        {
        }
    }
}
