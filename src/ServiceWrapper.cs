using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes a WCF channel for T to the application server at net.tcp://host:port/. The contract
    /// requires a session, which net.tcp gives.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            Channel = factory.CreateChannel();
            // The factory serves this one channel, so it goes when the channel is closed or aborted.
            ((IClientChannel)Channel).Closed += (sender, e) => factory.Abort();
        }
    }
}
