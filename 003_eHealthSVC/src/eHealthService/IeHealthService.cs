/*
 * Declares two WCF service contracts in the eHtalk namespace. Both exchange eHtalkMessage objects
 * serialized with XmlSerializer, require signed messages through ProtectionLevel.Sign, and allow a
 * client transaction to flow in.
 */
using System;
using System.Xml.Serialization;
using System.ServiceModel;
using SS = eHealth.MessageClass.External;

namespace eHealthService
{
    [ServiceContract(Namespace = "http://eHealth.gov.sk/eHtalk", ConfigurationName = "IeHealthService", ProtectionLevel = System.Net.Security.ProtectionLevel.Sign)]
    public interface IeHealthService
    {   
        /// <summary>
        /// Dispatch uses the Action URI, not the method name, so clients must send exactly this
        /// Action. ConfigurationName is the name that endpoint configuration refers to.
        /// </summary>
        [OperationContract(Action = "http://eHealth.gov.sk/eHtalk/IeHealthService/Receive", ReplyAction = "http://eHealth.gov.sk/eHtalk/IeHealthService/ReceiveResponse")]
        [XmlSerializerFormat()]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        SS.eHtalkMessage Receive(SS.eHtalkMessage value);
    }

    [ServiceContract(Namespace = "http://eHealth.gov.sk/eHtalk", ConfigurationName = "IeHealthSyncService", ProtectionLevel = System.Net.Security.ProtectionLevel.Sign)]
    public interface IeHealthSyncService
    {
        /// <summary>
        /// The method is named GetData, but requests are routed by this Action, which ends in
        /// Receive under the IeHealthSyncService path.
        /// </summary>
        [OperationContract(Action = "http://eHealth.gov.sk/eHtalk/IeHealthSyncService/Receive", ReplyAction = "http://eHealth.gov.sk/eHtalk/IeHealthSyncService/ReceiveResponse")]
        [XmlSerializerFormat()]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        SS.eHtalkMessage GetData(SS.eHtalkMessage value);
    }

}
