using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel to the application server at net.tcp://{valueA}:{valueB}/{contract},
    /// valueA being the host name and valueB the port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        public ServiceWrapper(string valueA, string valueB)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name)));
            KnownTypes.Apply(factory.Endpoint.Contract);
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
