using System.Web.Http.Dependencies;
using Unity;

namespace QuaneNix.WebAPI.MX
{
    /// <summary>
    /// Resolución de dependencias de Web API sobre el contenedor Unity para MX
    /// </summary>
    public class UnityResolver : QuaneNix.WebAPI.UnityResolver
    {
        public UnityResolver(IUnityContainer container) : base(container)
        {
        }

        public override IDependencyScope BeginScope()
        {
            return new UnityResolver(Container.CreateChildContainer());
        }
    }
}
