/*
 * Two console steps that look up a health professional. IdZPr asks EhealthCryptoController for the
 * identifier and stores it in Presense.IdZPr. IdentifikacneUdaje loads the request XML from
 * Presense.hPath and sends it synchronously as DajZPr_v1. It then cuts the DajZPr_Response element
 * out of the eHtalkMessage body and saves it to Program.Response. Both methods rethrow any failure
 * as an ArgumentException that carries only the original message, so callers lose the original
 * exception type and stack trace.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using Iam.Client;
using eHealth.ServiceConnection;
using System.IO;

namespace eHealthSVC.Service
{
	class DajZdravotnika
    {
        //Identifikátor zdravotníckeho pracovníka.
        public void IdZPr()
        {
            try
            {
                Console.WriteLine("Identifikátor zdravotníckeho pracovníka.");

                EhealthCryptoController crypto = new EhealthCryptoController();
                Presense.IdZPr = crypto.GetHealthProfessionalIdentifier();
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        //Identifikačné údaje zdravotníckeho pracovníka.
        public void IdentifikacneUdaje()
        {
            try
            {
                Console.WriteLine("Identifikácia zdravotníckeho pracovníka.");

                eHealthHelper connection = new eHealthHelper();

                //načítanie správy zo súboru
                XDocument document = XDocument.Load(Presense.hPath);

                //zaslanie požiadavky a čakanie na odpoveď
                string responsestr = connection.CallService(document.ToString(), "DajZPr_v1", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument Odpoved = XDocument.Parse(responsestr);
                // The prefixes bk and bl exist only for the XPath below. They are bound to the
                // envelope and JRUZ namespaces, so they need not match the prefixes used in the
                // reply.
                XmlNamespaceManager xnm = new XmlNamespaceManager(Odpoved.CreateReader().NameTable);
                xnm.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xnm.AddNamespace("bl", "http://eHealth.gov.sk/JRUZ/v1");
                // If the reply lacks this path, Response is null and the ToString call below
                // throws. That surfaces to the caller as an ArgumentException.
                XElement Response = Odpoved.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/bl:DajZPr_Response", xnm);
                // Reparsing the element makes it the root of its own document, so the saved file
                // holds only the response, without the eHtalkMessage envelope.
                XDocument document2 = XDocument.Parse(Response.ToString());

                if (document2 != null)
                {
                    document2.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

    }
}
