/*
 * Defines a WCF service contract whose single operation returns a TcpClientPortInterface to the
 * remote caller.
 */
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using System.ServiceModel;

namespace Pelbemex.GarleDor.TcpServer
{
    [ServiceContract]
    [DataContractFormat]
    public interface IRemoteInterfaceService
    {
        [OperationContract]
        TcpClientPortInterface GetRemoteInterface();
    }
}
