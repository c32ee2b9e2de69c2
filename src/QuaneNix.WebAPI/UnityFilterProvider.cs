using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Unity;

namespace QuaneNix.WebAPI
{
    /// <summary>
    /// Filtros de la acción con sus dependencias completadas por el contenedor Unity
    /// </summary>
    public class UnityFilterProvider : ActionDescriptorFilterProvider, IFilterProvider
    {
        private IUnityContainer Container { get; }

        public UnityFilterProvider(IUnityContainer container)
        {
            Container = container;
        }

        public new IEnumerable<FilterInfo> GetFilters(HttpConfiguration configuration, HttpActionDescriptor actionDescriptor)
        {
            var filters = base.GetFilters(configuration, actionDescriptor).ToList();
            foreach (var filter in filters)
            {
                Container.BuildUp(filter.Instance.GetType(), filter.Instance);
            }
            return filters;
        }
    }
}
