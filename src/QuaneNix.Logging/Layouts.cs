using System.Globalization;
using System.Text;

namespace QuaneNix.Logging
{
    /// <summary>
    /// Formato de texto de los eventos
    /// </summary>
    public abstract class Layout
    {
        internal Layout()
        {
        }

        internal abstract string Render(LogEvent logEvent);
    }

    /// <summary>
    /// Clase encargada de escribir cada evento en una entrada con toda su información
    /// </summary>
    public sealed class LayoutPredefinedFullInformation : Layout
    {
        /// <summary>
        /// Constructor principal
        /// </summary>
        /// <param name="renderErrorText">Texto que se escribe si falla el formateo de un evento</param>
        public LayoutPredefinedFullInformation(string renderErrorText)
        {
            RenderErrorText = renderErrorText;
        }

        private string RenderErrorText { get; }

        internal override string Render(LogEvent logEvent)
        {
            try
            {
                StringBuilder output = new StringBuilder()
                    .Append(logEvent.Time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture))
                    .Append(" [").Append(logEvent.Level).Append("] ")
                    .Append(logEvent.LoggerName);
                if (!string.IsNullOrEmpty(logEvent.MethodName))
                    output.Append(" (").Append(logEvent.MethodName).Append(')');
                if (!string.IsNullOrEmpty(logEvent.Message))
                    output.Append(" - ").Append(logEvent.Message);
                if (logEvent.Exception != null)
                    output.Append(" - ").Append(logEvent.Exception.ToString());
                return output.ToString();
            }
            catch
            {
                return RenderErrorText;
            }
        }
    }
}
