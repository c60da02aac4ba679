using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the channel of contract T to the application server at
    /// net.tcp://{host}:{port}/{name of T}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <summary>
        /// The factory that created Channel; it keeps the connection for reuse until it is aborted.
        /// </summary>
        public ChannelFactory<T> Factory { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            this.Factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            this.Channel = this.Factory.CreateChannel();
        }
    }
}
