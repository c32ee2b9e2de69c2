namespace QuaneNix.Core.Interface
{
    /// <summary>
    /// Lógica de negocio de seguridad
    /// </summary>
    public interface ISecurityBC
    {
        /// <summary>
        /// Devuelve el identificador del TPV que tiene la identidad indicada
        /// </summary>
        string GetPosIdFromIdentity(string identity);
    }
}
