using System.Xml;
using System.Xml.Serialization;

namespace eHealth.MessageClass.External
{
    /// <summary>
    /// The gateway's message: a Header naming the operation and its call context, and a Body whose
    /// Data holds exactly one element, all in the eHtalkMessage namespace.
    /// </summary>
    [XmlType(Namespace = eHtalkMessage.Namespace)]
    [XmlRoot(Namespace = eHtalkMessage.Namespace, IsNullable = false)]
    public class eHtalkMessage
    {
        public const string Namespace = "http://eHealth.gov.sk/eHtalkMessage";

        public eHtalkMessageHeader Header { get; set; }
        public eHtalkMessageBody Body { get; set; }
    }

    [XmlType(Namespace = eHtalkMessage.Namespace)]
    public class eHtalkMessageHeader
    {
        public string OperationName { get; set; }
        public string MessageId { get; set; }
        public string PPCType { get; set; }
        public string IdZPr { get; set; }
        public string IdOUPZS { get; set; }
        public string IdPrZS { get; set; }
        public string RcPrZS { get; set; }
        public string IdVL { get; set; }
        public string OdOd { get; set; }
        public int RecNo { get; set; }
        public int RecCnt { get; set; }
    }

    [XmlType(Namespace = eHtalkMessage.Namespace)]
    public class eHtalkMessageBody
    {
        public eHtalkMessageData Data { get; set; }
    }

    [XmlType(Namespace = eHtalkMessage.Namespace)]
    public class eHtalkMessageData
    {
        [XmlAnyElement]
        public XmlElement Any { get; set; }
    }
}
