using System;

namespace QuaneNix.Logging
{
    /// <summary>
    /// Operaciones de escritura de un logger
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Escribe un mensaje de nivel Info
        /// </summary>
        void LogInfo(string message);

        /// <summary>
        /// Escribe una excepción de nivel Error
        /// </summary>
        void LogError(Exception exception);

        /// <summary>
        /// Escribe un mensaje de nivel Error
        /// </summary>
        void LogError(string message);

        /// <summary>
        /// Escribe un mensaje y una excepción de nivel Error
        /// </summary>
        void LogError(string message, Exception exception);

        /// <summary>
        /// Escribe un mensaje y una excepción de nivel Fatal
        /// </summary>
        void LogFatal(string message, Exception exception);

        /// <summary>
        /// Escribe un mensaje y una excepción de nivel Fatal producidos en el método indicado
        /// </summary>
        void LogFatal(string message, Exception exception, string methodName);

        /// <summary>
        /// Escribe una excepción de nivel Fatal producida en el método indicado
        /// </summary>
        void LogFatal(Exception exception, string methodName);

        /// <summary>
        /// Escribe un mensaje de fallo con nivel Warn
        /// </summary>
        void LogFail(string message);
    }
}
