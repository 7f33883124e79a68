/*
 * WCF service contract with three remote operations: connect to a Server, disconnect, and report
 * status as text.
 */
using System.ServiceModel;
using PelreLix;

namespace WelvoFen.WCF
{

    [ServiceContract]
    public interface IVPNService
    {
        [OperationContract]
        bool Connect(Server server);

        [OperationContract]
        bool Disconnect();

        [OperationContract]
        string Status();
    }
}
