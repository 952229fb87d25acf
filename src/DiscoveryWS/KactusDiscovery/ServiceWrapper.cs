/*
 * Builds a net.tcp client channel for contract T with transport security and hands it out behind a
 * remoting transparent proxy. Every call on Channel reaches ChannelProxy.Invoke, which runs the
 * method on the real channel by reflection and returns its result, out and ref values or exception
 * as a ReturnMessage.
 */
using System;
using System.IO;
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

        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            Channel = (T)new ChannelProxy(factory.CreateChannel()).GetTransparentProxy();
        }

        // Reports a connection that the server has dropped as a CommunicationException, as WCF does on .NET;
        // Mono's net.tcp channel reports it as an IOException, or as a TimeoutException that comes before the timeout.
        class ChannelProxy : RealProxy, IRemotingTypeInfo
        {
            readonly T channel;

            public ChannelProxy(T channel) : base(typeof(T))
            {
                this.channel = channel;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInstanceOfType(channel);
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // MethodBase.Invoke writes out and ref results into this array, and ReturnMessage
                // carries them back to the caller.
                object[] args = call.Args;
                DateTime start = DateTime.UtcNow;
                try
                {
                    object result = call.MethodBase.Invoke(channel, args);
                    return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException ex)
                {
                    Exception failure = ex.InnerException;
                    // && binds tighter than ||, so every IOException converts; with a one-minute
                    // OperationTimeout, a TimeoutException after two seconds converts and one
                    // after sixty seconds stays as it is.
                    if (failure is IOException || failure is TimeoutException && DateTime.UtcNow - start < ((IContextChannel)channel).OperationTimeout)
                        failure = new CommunicationException(failure.Message, failure);
                    return new ReturnMessage(failure, call);
                }
            }
        }
    }
}
