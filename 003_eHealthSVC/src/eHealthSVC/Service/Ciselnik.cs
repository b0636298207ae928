/*
 * Checks the code-list version with the service, using a request template embedded in the
 * assembly. It extracts the Data element from the eHtalkMessage reply and saves its content to
 * Program.Response, the path SledujAdresar set earlier.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using eHealth.ServiceConnection;

namespace eHealthSVC.Service
{
    class Ciselnik
    {
        public void OverVerziu()
        {
            try
            {
                Console.WriteLine("Overenie verzie číselníka.");
                eHealthHelper Helper = new eHealthHelper();
                String file = "Requests.JRUZ.OverVerziuCiselnikov_v1.xml";
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(String.Format("eHealthSVC.{0}", file)))
                {
                    StreamReader reader = new StreamReader(stream);
                    // A synchronous call without PPC; the reply must be an XML string, because
                    // LoadXml parses it.
                    string httpResponse = Helper.CallService(reader.ReadToEnd(), "OverVerziuCiselnikov_v1", Properties.TPPCType.None, Properties.TCallType.Sync);
                    XmlDocument eHtalkMessage = new XmlDocument();
                    // External resources are not resolved while the reply is parsed.
                    eHtalkMessage.XmlResolver = null;
                    eHtalkMessage.LoadXml(httpResponse);
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(eHtalkMessage.NameTable);
                    nsmgr.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                    var node = eHtalkMessage.SelectSingleNode("/bk:eHtalkMessage/bk:Body/bk:Data", nsmgr);
                    // When the reply has no Data element, nothing is written, and the response
                    // file SledujAdresar deleted stays absent.
                    if (node != null)
                    {
                        XDocument dgIndex = XDocument.Parse(node.InnerXml);
                        dgIndex.Save(Program.Response);
                        Console.WriteLine(Path.GetFileName(Program.Response));
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; SledujAdresar passes it to ResponseError.
                throw new ArgumentException(ex.Message);
            }
        }
    }
}
