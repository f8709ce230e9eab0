using System;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        // Transport security signs and encrypts the stream with Windows credentials;
        // Mono's WCF passes the stream through unchanged.
        public ServiceWrapper(string host, string port)
        {
            // The endpoint path is the interface name without its first letter, e.g. IKNmPasypWCF
            // gives KNmPasypWCF.
            string name = typeof(T).Name.Substring(1);
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", host, port, name)));
            Channel = (T)new Canal(factory).GetTransparentProxy();
        }

        // Mono connects when a channel is created; the channel is made at its first call instead,
        // so that a server that can't be reached fails that call with a CommunicationException.
        private class Canal : RealProxy, IRemotingTypeInfo
        {
            private readonly ChannelFactory<T> factory;
            private T channel;

            public Canal(ChannelFactory<T> factory) : base(typeof(T))
            {
                this.factory = factory;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                // This lets the proxy be cast to IClientChannel as well as to T, for closing or
                // aborting it.
                return fromType.IsAssignableFrom(typeof(T)) || fromType.IsAssignableFrom(typeof(IClientChannel));
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                try
                {
                    // Only calls to T's own methods create the channel.
                    if (channel == null && call.MethodBase.DeclaringType == typeof(T))
                    {
                        channel = factory.CreateChannel();
                    }
                    // Before the first call the factory answers for the channel's state, Close and Abort.
                    object target = channel != null ? (object)channel : factory;
                    object result = call.MethodBase.Invoke(target, args);
                    // The args go back so that out and ref values reach the caller.
                    return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e)
                {
                    // Unwrapped so that the caller sees the service's own exception, such as a
                    // FaultException.
                    return new ReturnMessage(e.InnerException, call);
                }
                catch (SocketException e)
                {
                    // EndpointNotFoundException is a CommunicationException, so unreachable
                    // servers fail the same way on every path.
                    return new ReturnMessage(new EndpointNotFoundException(e.Message, e), call);
                }
            }
        }
    }
}
