using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the contract T on the application server at host and TCP port. The channel is
    /// sessionful, as net.tcp carries sessions.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
