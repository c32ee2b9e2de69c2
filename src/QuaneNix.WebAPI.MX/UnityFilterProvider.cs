using Unity;

namespace QuaneNix.WebAPI.MX
{
    /// <summary>
    /// Filtros de la acción con sus dependencias completadas por el contenedor Unity para MX
    /// </summary>
    public class UnityFilterProvider : QuaneNix.WebAPI.UnityFilterProvider
    {
        public UnityFilterProvider(IUnityContainer container) : base(container)
        {
        }
    }
}
