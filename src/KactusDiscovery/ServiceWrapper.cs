/*
 * Builds one unsecured net.tcp ChannelFactory for contract T, names the endpoint after the type
 * and applies KnownTypes before any channel exists; each read of Channel creates a new channel.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel to the application server at net.tcp://{host}:{port}/{contract}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        public ServiceWrapper(string host, string port)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", host, port, typeof(T).Name)));
            KnownTypes.Apply(factory.Endpoint.Contract);
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
