namespace QuaneNix.Logging
{
    /// <summary>
    /// Niveles de log que puede tener un evento. UserInfo y Warning, los nombres que usa la
    /// configuración del TPV, son los mismos niveles que Info y Warn.
    /// </summary>
    public enum LogLevelType
    {
        Trace,
        Detail,
        Debug,
        Info,
        UserInfo = Info,
        TechnicalInfo,
        Http,
        Warn,
        Warning = Warn,
        Error,
        Fatal
    }
}
