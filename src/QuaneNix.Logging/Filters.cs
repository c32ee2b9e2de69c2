namespace QuaneNix.Logging
{
    /// <summary>
    /// Eslabón de una cadena de filtros de eventos
    /// </summary>
    public abstract class Filter
    {
        internal Filter(Filter next)
        {
            Next = next;
        }

        internal Filter Next { get; }

        /// <summary>
        /// Un evento que no decide este filtro pasa al siguiente; el final de la cadena lo acepta
        /// </summary>
        internal virtual bool IsAccepted(LogEvent logEvent) => Next == null || Next.IsAccepted(logEvent);
    }

    /// <summary>
    /// Filtro que acepta los eventos del nivel indicado (y con datos sensibles si se exige)
    /// </summary>
    public sealed class FilterLogLevelMatch : Filter
    {
        /// <summary>
        /// Constructor principal
        /// </summary>
        public FilterLogLevelMatch(Filter next, LogLevelType triggerEvent, bool mustContainSensitiveData) : base(next)
        {
            TriggerEvent = triggerEvent;
            MustContainSensitiveData = mustContainSensitiveData;
        }

        private LogLevelType TriggerEvent { get; }

        private bool MustContainSensitiveData { get; }

        internal override bool IsAccepted(LogEvent logEvent)
        {
            if (logEvent.Level == TriggerEvent && (!MustContainSensitiveData || logEvent.ContainsSensitiveData))
                return true;
            return base.IsAccepted(logEvent);
        }
    }

    /// <summary>
    /// Filtro que rechaza todos los eventos
    /// </summary>
    public sealed class FilterDenyAll : Filter
    {
        /// <summary>
        /// Constructor principal
        /// </summary>
        public FilterDenyAll(Filter next) : base(next)
        {
        }

        internal override bool IsAccepted(LogEvent logEvent) => false;
    }
}
