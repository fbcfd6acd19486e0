using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace AdminStudioHost
{
    /// <summary>
    /// The data contract serializer of one operation, made with the operation's known types
    /// (its [ServiceKnownType]s) and the client's item limit. Mono's description gives an
    /// operation no serializer behavior, and its message formatter then passes the operation's
    /// known types to the serializer only for asynchronous operations; without this a parameter
    /// typed as an interface (ICatalogBuilderData, IDeploymentData, List&lt;IImportItem&gt;, ...)
    /// cannot be read.
    /// </summary>
    internal sealed class OperationSerializerBehavior : DataContractSerializerOperationBehavior
    {
        private readonly IList<Type> _knownTypes;

        public OperationSerializerBehavior(OperationDescription operation, DataContractSerializerOperationBehavior replaced, int maxItemsInObjectGraph)
            : base(operation, replaced == null ? new DataContractFormatAttribute() : replaced.DataContractFormatAttribute)
        {
            _knownTypes = operation.KnownTypes.ToList();
            MaxItemsInObjectGraph = maxItemsInObjectGraph;
            if (replaced != null)
            {
                IgnoreExtensionDataObject = replaced.IgnoreExtensionDataObject;
                DataContractSurrogate = replaced.DataContractSurrogate;
                DataContractResolver = replaced.DataContractResolver;
            }
        }

        /// <summary>
        /// Gives each operation this serializer behavior, in place of the one the description
        /// made, if any.
        /// </summary>
        public static void Apply(ContractDescription contract, int maxItemsInObjectGraph)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                DataContractSerializerOperationBehavior replaced = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (replaced != null)
                {
                    operation.Behaviors.Remove(replaced);
                }
                operation.Behaviors.Add(new OperationSerializerBehavior(operation, replaced, maxItemsInObjectGraph));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, WithOperationTypes(knownTypes));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, WithOperationTypes(knownTypes));
        }

        private IList<Type> WithOperationTypes(IList<Type> knownTypes)
        {
            return (knownTypes ?? Enumerable.Empty<Type>()).Concat(_knownTypes).Distinct().ToList();
        }
    }
}
