using System;
using System.Collections.Generic;
using System.Web.Http.Dependencies;
using Unity;
using Unity.Exceptions;

namespace QuaneNix.WebAPI
{
    /// <summary>
    /// Resolución de dependencias de Web API sobre el contenedor Unity; cada ámbito es un
    /// contenedor hijo
    /// </summary>
    public class UnityResolver : IDependencyResolver
    {
        protected IUnityContainer Container { get; }

        public UnityResolver(IUnityContainer container)
        {
            Container = container;
        }

        /// <summary>
        /// Un tipo que el contenedor no sabe construir da null, y Web API usa el suyo
        /// </summary>
        public object GetService(Type serviceType)
        {
            try
            {
                return Container.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                return Container.ResolveAll(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return new List<object>();
            }
        }

        public virtual IDependencyScope BeginScope()
        {
            return new UnityResolver(Container.CreateChildContainer());
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            Container.Dispose();
        }
    }
}
