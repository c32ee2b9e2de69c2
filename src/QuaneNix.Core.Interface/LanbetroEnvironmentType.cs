namespace QuaneNix.Core.Interface
{
    /// <summary>
    /// Tipos de entorno de ejecución
    /// </summary>
    public enum LanbetroEnvironmentType
    {
        None,
        Standard
    }
}
