using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T over net.tcp to the application server at
    /// net.tcp://{valueA}:{valueB}/{name of T}, where valueA is its host and valueB its port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name));
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
