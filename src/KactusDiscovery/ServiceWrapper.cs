using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates a channel of contract T to the application server at host valueA and port valueB,
    /// over net.tcp, which carries the session the contract requires. Every new channel is a new
    /// server session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress direccion = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name));
            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion);
            Channel = fabrica.CreateChannel();
        }
    }
}
