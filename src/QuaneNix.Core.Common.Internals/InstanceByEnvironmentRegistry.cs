using QuaneNix.Core.Interface;
using QuaneNix.EnvironmentConfigurationProvider.Interface;
using System;
using System.Collections.Concurrent;

namespace QuaneNix.Core.Common.Internals
{
    /// <summary>
    /// Una instancia de T por cada tipo de entorno, creada en la primera petición
    /// </summary>
    internal class InstanceByEnvironmentRegistry<T> where T : class
    {
        private ConcurrentDictionary<LanbetroEnvironmentType, Lazy<T>> InstanceDictionary { get; } = new ConcurrentDictionary<LanbetroEnvironmentType, Lazy<T>>();

        private Func<LanbetroEnvironmentType, IEnvironmentConfigurationProvider, T> CreateInstance { get; }

        public InstanceByEnvironmentRegistry(Func<LanbetroEnvironmentType, IEnvironmentConfigurationProvider, T> createInstance)
        {
            CreateInstance = createInstance;
        }

        /// <summary>
        /// Devuelve la instancia del entorno, creándola si no existe
        /// </summary>
        public T Get(LanbetroEnvironmentType environmentType, IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            return InstanceDictionary.GetOrAdd(environmentType, (type) => new Lazy<T>(() => CreateInstance(type, environmentConfigurationProvider))).Value;
        }

        /// <summary>
        /// Indica si ya existe la instancia del entorno
        /// </summary>
        public bool IsSet(LanbetroEnvironmentType environmentType)
        {
            return InstanceDictionary.TryGetValue(environmentType, out var instance) && instance.IsValueCreated;
        }

        /// <summary>
        /// Olvida la instancia liberada, para que la siguiente petición cree otra
        /// </summary>
        public void Remove(LanbetroEnvironmentType environmentType, T instance)
        {
            if (InstanceDictionary.TryGetValue(environmentType, out var current) && current.IsValueCreated && ReferenceEquals(current.Value, instance))
            {
                InstanceDictionary.TryRemove(environmentType, out _);
            }
        }
    }
}
