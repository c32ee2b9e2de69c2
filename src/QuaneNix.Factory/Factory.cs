using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuaneNix.Factory
{
    /// <summary>
    /// Factoría que crea la clase asociada a cada interfaz
    /// </summary>
    public interface IFactory
    {
        /// <summary>
        /// Crea una instancia de la clase asociada a la interfaz T
        /// </summary>
        T CreateInstanceFromInterface<T>() where T : class;
    }

    /// <summary>
    /// Gestión de las asociaciones de la factoría
    /// </summary>
    public interface IFactoryManagement
    {
        /// <summary>
        /// Añade o actualiza las asociaciones interfaz - clase
        /// </summary>
        void AddOrUpdateInterfaceToClassMapping(IDictionary<Type, Type> interfaceToClassMapping);
    }

    /// <summary>
    /// Error de la factoría
    /// </summary>
    public class GenericErrorException : Exception
    {
        public GenericErrorException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Clase encargada de crear las instancias asociadas a las interfaces
    /// </summary>
    public class Factory : IFactory, IFactoryManagement
    {
        private ConcurrentDictionary<Type, Type> InterfaceToClassMapping { get; } = new ConcurrentDictionary<Type, Type>();

        private Factory()
        {
        }

        /// <summary>
        /// Crea una factoría sin asociaciones
        /// </summary>
        public static Task<IFactory> CreateAsync()
        {
            return Task.FromResult<IFactory>(new Factory());
        }

        public T CreateInstanceFromInterface<T>() where T : class
        {
            if (!InterfaceToClassMapping.TryGetValue(typeof(T), out Type classType))
            {
                throw new GenericErrorException("No hay ninguna clase asociada a la interfaz " + typeof(T).FullName);
            }
            return (T)Activator.CreateInstance(classType);
        }

        public void AddOrUpdateInterfaceToClassMapping(IDictionary<Type, Type> interfaceToClassMapping)
        {
            foreach (var mapping in interfaceToClassMapping)
            {
                InterfaceToClassMapping[mapping.Key] = mapping.Value;
            }
        }
    }
}
