using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates a channel of contract T to the application server at host servidor and port puerto,
    /// over net.tcp, which carries the session the contract requires. Every new channel is a new
    /// server session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            EndpointAddress direccion = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", servidor, puerto, typeof(T).Name));
            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion);
            Channel = fabrica.CreateChannel();
        }
    }
}
