using System;
using System.Collections;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

namespace Wormhole.Interface
{
    /// <summary>
    /// The link between manager and engine: .NET Remoting over TCP on 127.0.0.1. The port is the
    /// appSettings key EnginePort of the running program's .config (default 8765).
    /// </summary>
    public static class ServiceControlAccessHost
    {
        public const string ObjectUri = "ServiceControlAccess";
        public const string PortSetting = "EnginePort";
        public const int DefaultPort = 8765;

        private static TcpChannel channel;
        private static ServiceControlAccessBase served;

        /// <summary>
        /// The configured port.
        /// </summary>
        public static int Port
        {
            get
            {
                int port;
                return int.TryParse(ConfigurationManager.AppSettings[PortSetting], out port) ? port : DefaultPort;
            }
        }

        /// <summary>
        /// Engine side: serves Instance (which implements IServiceControlAccess) until Stop.
        /// </summary>
        public static void Start(ServiceControlAccessBase Instance)
        {
            BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
            formatter.TypeFilterLevel = TypeFilterLevel.Full;
            IDictionary properties = new Hashtable();
            properties["name"] = ObjectUri;
            properties["port"] = Port;
            properties["bindTo"] = "127.0.0.1";
            channel = new TcpChannel(properties, null, formatter);
            ChannelServices.RegisterChannel(channel, false);
            RemotingServices.Marshal(Instance, ObjectUri, typeof(IServiceControlAccess));
            served = Instance;
        }

        /// <summary>
        /// Engine side: stops serving.
        /// </summary>
        public static void Stop()
        {
            if (served != null)
            {
                RemotingServices.Disconnect(served);
                served = null;
            }
            if (channel != null)
            {
                ChannelServices.UnregisterChannel(channel);
                channel = null;
            }
        }

        /// <summary>
        /// Manager side: a proxy of the engine's object. Nothing is sent until a method is called;
        /// a call throws while the engine is not running.
        /// </summary>
        public static IServiceControlAccess Connect()
        {
            return (IServiceControlAccess)Activator.GetObject(typeof(IServiceControlAccess), "tcp://127.0.0.1:" + Port + "/" + ObjectUri);
        }
    }

    /// <summary>
    /// Base of the engine's served object. It has no lease, so it stays reachable for the life of
    /// the service, also while no manager calls it.
    /// </summary>
    public abstract class ServiceControlAccessBase : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
