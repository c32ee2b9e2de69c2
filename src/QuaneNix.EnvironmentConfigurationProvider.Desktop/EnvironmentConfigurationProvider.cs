/*
 * Returns the desktop interface-to-class pairs in the dictionary shape that
 * Factory.AddOrUpdateInterfaceToClassMapping takes, so that a factory given them builds PosBC for
 * IPosBC and SecurityBC for ISecurityBC.
 */
using QuaneNix.Core.BC;
using QuaneNix.Core.Interface;
using QuaneNix.EnvironmentConfigurationProvider.Interface;
using QuaneNix.Factory;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuaneNix.EnvironmentConfigurationProvider.Desktop
{
    /// <summary>
    /// Proveedor de configuración del entorno de escritorio
    /// </summary>
    public class EnvironmentConfigurationProvider : IEnvironmentConfigurationProvider
    {
        /// <summary>
        /// Neither argument is read, so every environment type gets the same two pairs.
        /// </summary>
        public Task<IDictionary<Type, Type>> GetFactoryInterfaceToInstanceDataMapping(LanbetroEnvironmentType environmentType, IFactory factory)
        {
            // A new dictionary is built on each call, so a caller that changes it does not affect
            // later calls.
            IDictionary<Type, Type> output = new Dictionary<Type, Type>
            {
                { typeof(IPosBC), typeof(PosBC) },
                { typeof(ISecurityBC), typeof(SecurityBC) }
            };
            // The task is already completed and nothing here awaits.
            return Task.FromResult(output);
        }
    }
}
