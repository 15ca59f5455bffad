/*
 * Forwards GetRemoteInterface to a WCF channel for IRemoteInterfaceService at the given URI, so
 * callers use the remote service through the same interface. The channel uses net.tcp with
 * security mode None.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

using Pelbemex.GarleDor.TcpServer;
using Pelbemex.GarleDor.Hardware.PortInterfaces;

namespace Pelbemex.GarleDor
{
    class RemoteInterfaceServiceClient : IRemoteInterfaceService
    {
        IRemoteInterfaceService service;

        public RemoteInterfaceServiceClient(Uri uri)
        {

            EndpointAddress ServiceAddress;
            ChannelFactory<IRemoteInterfaceService> channelFactory;

            ServiceAddress = new EndpointAddress(uri);

            channelFactory = new ChannelFactory<IRemoteInterfaceService>(new NetTcpBinding(SecurityMode.None), ServiceAddress);
            // The channel is created once here and reused for every later call.
            service = channelFactory.CreateChannel();

        }
        
        public TcpClientPortInterface GetRemoteInterface ()
        {

            return service.GetRemoteInterface ();

        }

    }
}
