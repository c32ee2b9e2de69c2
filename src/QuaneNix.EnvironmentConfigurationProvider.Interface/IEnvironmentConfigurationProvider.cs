using QuaneNix.Core.Interface;
using QuaneNix.Factory;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuaneNix.EnvironmentConfigurationProvider.Interface
{
    /// <summary>
    /// Proveedor de la configuración de un entorno de ejecución
    /// </summary>
    public interface IEnvironmentConfigurationProvider
    {
        /// <summary>
        /// Devuelve las asociaciones interfaz - clase que la factoría usa en el entorno indicado
        /// </summary>
        Task<IDictionary<Type, Type>> GetFactoryInterfaceToInstanceDataMapping(LanbetroEnvironmentType environmentType, IFactory factory);
    }
}
