/*
 * Opens a WCF client channel for contract T over net.tcp with transport security. Before the
 * factory creates the channel, TiposConocidos.Aplicar replaces each operation's DataContract
 * serializer behaviour with one that builds serializers from the operation's own known types.
 * KNmPldomWCF.Abrir applies the same swap on its host, so both ends serialize alike.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(String servidor, String puerto)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            EndpointAddress address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name.Substring(1));
            ChannelFactory<T> factory = new ChannelFactory<T>(binding, address);
            TiposConocidos.Aplicar(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    // Mono's formatter leaves an operation's ServiceKnownType (object[]) out of its serializers;
    // this behaviour hands them in, so arrays travel where the contract types them as object.
    public class TiposConocidos : DataContractSerializerOperationBehavior
    {
        private OperationDescription operacion;

        public TiposConocidos(OperationDescription operacion) : base(operacion)
        {
            this.operacion = operacion;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            // The knownTypes argument is dropped in favour of the operation's own list.
            return base.CreateSerializer(type, name, ns, operacion.KnownTypes);
        }

        public static void Aplicar(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new TiposConocidos(operacion));
            }
        }
    }
}
