/*
 * Rewrites a namespace inside type names during deserialization so they resolve under the
 * replacement namespace.
 */
using System;
using System.Runtime.Serialization;

namespace MobileSchedulerConfigurator
{
    public class SerializationNamespaceConverter : SerializationBinder
    {
        /// <summary>
        /// The assembly name is ignored; Type.GetType receives only the rewritten type name.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Zamiana namespace na nową nazwę
            typeName = typeName.Replace("KonfiguratorIntegracji", "CALLENOR.IntegrationLibrary");

            // Zwrócenie typu
            return Type.GetType(typeName);
        }
    }
}
