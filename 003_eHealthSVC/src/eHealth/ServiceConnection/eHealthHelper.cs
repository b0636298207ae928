using System;
using System.IO;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;
using eHealth.MessageClass.External;
using eHealthService;
using Iam.Client;
using static eHealthSVC.Service.Properties;

namespace eHealth.ServiceConnection
{
    /// <summary>
    /// Sends one request to the national gateway: wraps it as Body/Data of an eHtalkMessage whose
    /// Header carries the operation and the call context loaded into Presense, and returns the
    /// answer as XML text. A fault or a failed connection throws.
    /// </summary>
    public class eHealthHelper
    {
        public EhealthCryptoController GlobalCC { get; } = new EhealthCryptoController();

        public string CallService(string request, string serviceName, TPPCType ppcType, TCallType callType)
        {
            XmlDocument data = new XmlDocument();
            data.LoadXml(request);
            eHtalkMessage message = new eHtalkMessage
            {
                Header = new eHtalkMessageHeader
                {
                    OperationName = serviceName,
                    MessageId = Guid.NewGuid().ToString(),
                    PPCType = ppcType.ToString(),
                    IdZPr = Presense.IdZPr,
                    IdOUPZS = Presense.IdOUPZS,
                    IdPrZS = Presense.IdPrZS,
                    RcPrZS = Presense.RcPrZS,
                    IdVL = Presense.IdVL,
                    OdOd = Presense.OdOd,
                    RecNo = Presense.RecNo,
                    RecCnt = Presense.RecCnt
                },
                Body = new eHtalkMessageBody { Data = new eHtalkMessageData { Any = data.DocumentElement } }
            };

            // Every caller waits for the answer (TCallType.Sync).
            using (ChannelFactory<IeHealthSyncService> factory = new ChannelFactory<IeHealthSyncService>("IeHealthSyncService"))
            {
                eHtalkMessage answer = factory.CreateChannel().GetData(message);
                StringWriter text = new StringWriter();
                new XmlSerializer(typeof(eHtalkMessage)).Serialize(text, answer);
                return text.ToString();
            }
        }
    }
}
