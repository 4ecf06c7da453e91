using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the session channel of contract T to net.tcp://{server}:{port}/{contract name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string server, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + server + ":" + port + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
