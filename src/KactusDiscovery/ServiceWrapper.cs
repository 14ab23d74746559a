using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the contract T on the application server: valueA is its host name and valueB its TCP
    /// port. The channel is sessionful, as net.tcp carries sessions.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
