using QuaneNix.Core.Interface;

namespace QuaneNix.Core.BC
{
    /// <summary>
    /// Lógica de negocio de seguridad sobre los datos locales
    /// </summary>
    public class SecurityBC : ISecurityBC
    {
        public string GetPosIdFromIdentity(string identity)
        {
            return LocalDataHelper.GetPOS(x => x.Identity == identity, "la identidad " + identity).Id;
        }
    }
}
