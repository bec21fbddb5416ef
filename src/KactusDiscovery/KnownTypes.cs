using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the types that the contract's [ServiceKnownType] attributes name known to every
    /// operation's serializer. Mono ignores those attributes, so an object part holding an
    /// object[] would not serialize. Client and server apply it before they open.
    /// </summary>
    public static class KnownTypes
    {
        public static void Apply(ContractDescription contract)
        {
            List<Type> types = contract.ContractType.GetMethods()
                .SelectMany(m => m.GetCustomAttributes(typeof(ServiceKnownTypeAttribute), false))
                .Select(a => ((ServiceKnownTypeAttribute)a).Type).Distinct().ToList();
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new Serializer(operation, types));
            }
        }

        private class Serializer : DataContractSerializerOperationBehavior
        {
            private readonly List<Type> types;

            public Serializer(OperationDescription operation, List<Type> types) : base(operation)
            {
                this.types = types;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                return base.CreateSerializer(type, name, ns, knownTypes.Concat(types).ToList());
            }
        }
    }
}
