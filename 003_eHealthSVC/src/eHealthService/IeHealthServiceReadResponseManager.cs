/*
 * Declares two WCF contracts that fetch a stored response by correlation ID. One returns raw XML
 * as an XElement and the other returns a typed eHtalkMessage. Both require signed messages and
 * allow transaction flow.
 */
using System;
using System.Xml.Serialization;
using System.ServiceModel;
using System.Xml.Linq;
using SS = eHealth.MessageClass.External;

namespace eHealthService
{
    [ServiceContract(Namespace = "http://eHealth.gov.sk/eHtalk", ConfigurationName = "IeHealthServiceReadResponseManager", ProtectionLevel = System.Net.Security.ProtectionLevel.Sign)]
    public interface IeHealthServiceReadResponseManager
    {   
        /// <summary>
        /// Returning an XElement hands the caller the response as untyped XML, without binding it
        /// to the message classes.
        /// </summary>
        [OperationContract(Action = "http://eHealth.gov.sk/eHtalk/IeHealthServiceReadResponseManager/Receive", ReplyAction = "http://eHealth.gov.sk/eHtalk/IeHealthServiceReadResponseManager/ReceiveResponse")]
        [XmlSerializerFormat()]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        XElement GetData(string correlationID);
    }

    [ServiceContract(Namespace = "http://eHealth.gov.sk/eHtalk", ConfigurationName = "IeHealthServiceReadResponseManagerTyped", ProtectionLevel = System.Net.Security.ProtectionLevel.Sign)]
    public interface IeHealthServiceReadResponseManagerTyped
    {
        /// <summary>
        /// Each contract has its own Action URIs and ConfigurationName, so the raw and typed
        /// variants of GetData can be hosted and configured side by side.
        /// </summary>
        [OperationContract(Action = "http://eHealth.gov.sk/eHtalk/IeHealthServiceReadResponseManagerTyped/Receive", ReplyAction = "http://eHealth.gov.sk/eHtalk/IeHealthServiceReadResponseManagerTyped/ReceiveResponse")]
        [XmlSerializerFormat()]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        SS.eHtalkMessage GetData(string correlationID);
    }

}
