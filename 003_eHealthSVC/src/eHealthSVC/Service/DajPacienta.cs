/*
 * Each public method makes one synchronous call to an eHealth service through a new eHealthHelper
 * and turns the eHtalkMessage reply into output. The request comes either from an XML resource
 * embedded under "eHealthSVC.Requests." or from the file at Presense.hPath. The needed part of the
 * reply's Body/Data is found with XPath, and most methods save it to Program.Response and print
 * that file's name. The contact-data methods also decrypt or encrypt payloads through
 * helper.GlobalCC, and IdPrZS stores a decoded identifier in Presense.IdPrZS. Failures reach the
 * caller as an ArgumentException that carries only the original message.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using eHealth.ServiceConnection;
using eHealth.Security;
using Iam.Client;
using System.Reflection;
using System.Text.RegularExpressions;

namespace eHealthSVC.Service
{
    /// <summary>
    /// The class has no fields. Each method builds its own helper and XML objects, so calls share
    /// state only through the static Presense and Program members they read or write, and the
    /// caller must set those first.
    /// </summary>
    internal class DajPacienta
    {
        /// <summary>
        /// Sends the embedded JRUZ envelope to DajJRUZIdentifikator_GW_v2 and stores the patient
        /// identifier decoded from the reply in Presense.IdPrZS. This method writes no response
        /// file.
        /// </summary>
        public void IdPrZS()
        {
            try
            {
                Console.WriteLine("Identifikácia pacienta.");
                // A new helper is created on each call, so no connection or crypto state is kept
                // between methods here except what eHealthHelper itself holds statically.
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                string dataMatchingRuleName = "Requests.JRUZ.SDSEnvelope.xml";
                // The resource name is the default namespace plus the relative name, e.g.
                // "Requests.JRUZ.SDSEnvelope.xml" becomes
                // "eHealthSVC.Requests.JRUZ.SDSEnvelope.xml". If no resource has that name,
                // GetManifestResourceStream returns null, the StreamReader constructor throws
                // ArgumentNullException, and the catch below rethrows it as ArgumentException.
                using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(String.Format("eHealthSVC.{0}", dataMatchingRuleName)))
                {
                    StreamReader sr = new StreamReader(stream);
                    string request = sr.ReadToEnd();
                    //8. Zavolaj na strane GW
                    string xmlStr = helper.CallService(request, "DajJRUZIdentifikator_GW_v2", Properties.TPPCType.None, Properties.TCallType.Sync);

                    // The service reply must be well-formed XML. LoadXml throws XmlException
                    // otherwise, and the catch block converts that exception.
                    doc.LoadXml(xmlStr);
                    XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.NameTable);
                    // The prefix exists only for the XPath query. The reply may use any prefix or
                    // a default namespace, because matching is done by namespace URI.
                    xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");

                    // The absolute path requires eHtalkMessage to be the root element. A reply
                    // with a different envelope yields null here.
                    XmlNode node = doc.SelectSingleNode("/bk:eHtalkMessage/bk:Body/bk:Data", xmlnsManager);
                    // When Data is missing, the method returns quietly. Presense.IdPrZS keeps its
                    // previous value and nothing is printed.
                    if (node != null)
                    {
                        // InnerXml is the serialized content of Data. It must contain exactly one
                        // top-level element, otherwise XDocument.Parse throws.
                        XDocument data = XDocument.Parse(node.InnerXml);
                        XmlNamespaceManager xmlns = new XmlNamespaceManager(data.CreateReader().NameTable);
                        xmlns.AddNamespace("bl", "http://eHealth.gov.sk/JRUZ/v1");
                        // The leading "//" matches an Id/extension pair at any depth, and the
                        // first match in document order is taken.
                        XElement xel = data.XPathSelectElement("//bl:Id/bl:extension", xmlns);

                        EhealthCryptoController testCC = new EhealthCryptoController();

                        string verificationCode = null;
                        eHealth.Security.Esid.CompositionHashCollection compositionHash = null;
                        eHealth.Security.Esid.EsidSignatureStatus esidSignatureStatus;
                        // The extension value is read as an ESID and decoded by the shared crypto
                        // controller. Only the patient identifier is kept; the verification code,
                        // composition hash and signature status are discarded.
                        string patientIdentifier = helper.GlobalCC.ExtractPatientIdentifierFromEsid((string)xel, out verificationCode, out compositionHash, out esidSignatureStatus);
                        // This is a static assignment, so each successful call overwrites the
                        // identifier left by any earlier call.
                        eHealth.ServiceConnection.Presense.IdPrZS = patientIdentifier;

                        // Path.GetFileName prints only the last segment, e.g. "C:\out\resp.xml"
                        // prints "resp.xml".
                        Console.WriteLine(Path.GetFileName(Program.Response));
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is carried over. The original exception type, stack trace and
                // inner exception are not attached, so callers can catch only ArgumentException.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the embedded DajZP_PrZS_GW_v2 request and saves everything under the reply's
        /// Body/Data to Program.Response.
        /// </summary>
        public void ZP_PrZS()
        {
            try
            {
                Console.WriteLine("Zdravotné poistenie pacienta.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                string dataMatchingRuleName = "Requests.JRUZ.DajZP_PrZS_GW_v2.xml"; 
                using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(String.Format("eHealthSVC.{0}", dataMatchingRuleName)))
                {
                    StreamReader sr = new StreamReader(stream);
                    string request = sr.ReadToEnd();
                    //8. Zavolaj na strane GW		            
                    string xmlStr = helper.CallService(request, "DajZP_PrZS_GW_v2", Properties.TPPCType.None, Properties.TCallType.Sync);
                    // From here on the steps match IdPrZS: load the reply, map the eHtalkMessage
                    // prefix and select Body/Data by absolute path.
                    doc.LoadXml(xmlStr);
                    XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.NameTable);
                    xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");

                    XmlNode node = doc.SelectSingleNode("/bk:eHtalkMessage/bk:Body/bk:Data", xmlnsManager);
                    // A reply without Data writes no file and prints nothing, so an older file at
                    // Program.Response is left untouched.
                    if (node != null)
                    {
                        // The content of Data, not the Data element itself, becomes the saved
                        // document. Exactly one child element is required for parsing to succeed.
                        XDocument data = XDocument.Parse(node.InnerXml);
                        // XDocument.Save creates or overwrites the file at Program.Response.
                        data.Save(Program.Response);
                        Console.WriteLine(Path.GetFileName(Program.Response));
                    }
                 }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Records a preliminary consent with the embedded request and saves the element
        /// IdSuhlasu.
        /// </summary>
        public void DajPredbeznySuhlas()
        {
            try
            {
                Console.WriteLine("Predbežný súhlas pacienta.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                string dataMatchingRuleName = "Requests.EZKO.ZapisSuhlasOsobyPrePZS.xml";
                using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(String.Format("eHealthSVC.{0}", dataMatchingRuleName)))
                {
                    StreamReader sr = new StreamReader(stream);
                    string request = sr.ReadToEnd();
                    //8. Zavolaj na strane GW		            
                    string xmlStr = helper.CallService(request, "ZapisSuhlasOsobyPrePZS", Properties.TPPCType.None, Properties.TCallType.Sync);
                    // The reply is handled the same way as in the methods above, and the consent
                    // namespace is mapped as a second prefix for the deeper path.
                    doc.LoadXml(xmlStr);
                    XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.NameTable);
                    xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                    xmlnsManager.AddNamespace("bl", "http://eHealth.gov.sk/SpravaSuhlasov/v1");
                    // The element is selected in the consent-management namespace and saved whole,
                    // so the consent id it holds as text is kept.
                    XmlNode node = doc.SelectSingleNode("/bk:eHtalkMessage/bk:Body/bk:Data/bl:IdSuhlasu", xmlnsManager);
                    if (node != null)
                    {
                        // OuterXml is used because IdSuhlasu holds only text. Its InnerXml would
                        // be a bare string, which XDocument.Parse rejects as having no root
                        // element.
                        XDocument data = XDocument.Parse(node.OuterXml);
                        data.Save(Program.Response);
                        Console.WriteLine(Path.GetFileName(Program.Response));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the embedded PrevezmiVymennyListok_v6 request and saves the children of the
        /// PrevezmiVymennyListok_Response element.
        /// </summary>
        public void PrevezmiVymennyListok()
        {
            try
            {
                Console.WriteLine("Prevezmi výmenný lístok.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                string dataMatchingRuleName = "Requests.ALOK.PrevezmiVymennyListok_v6.xml";
                using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(String.Format("eHealthSVC.{0}", dataMatchingRuleName)))
                {
                    StreamReader sr = new StreamReader(stream);
                    string request = sr.ReadToEnd();
                    //8. Zavolaj na strane GW		            
                    string xmlStr = helper.CallService(request, "PrevezmiVymennyListok_v6", Properties.TPPCType.None, Properties.TCallType.Sync);
                    doc.LoadXml(xmlStr);
                    XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.NameTable);
                    xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                    // The response element lies in the Allocation namespace, so a second prefix is
                    // mapped for the path below.
                    xmlnsManager.AddNamespace("bl", "http://eHealth.gov.sk/Allocation/v1");
                    XmlNode node = doc.SelectSingleNode("/bk:eHtalkMessage/bk:Body/bk:Data/bl:PrevezmiVymennyListok_Response", xmlnsManager);
                    if (node != null)
                    {
                        // InnerXml drops the response wrapper itself. The element must hold
                        // exactly one child element for the parse to succeed.
                        XDocument data = XDocument.Parse(node.InnerXml);
                        data.Save(Program.Response);
                        Console.WriteLine(Path.GetFileName(Program.Response));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the XML file at Presense.hPath to ZapisSuhlasOsobyPrePZS, the same operation
        /// DajPredbeznySuhlas uses with its embedded request, and saves the IdSuhlasu element of
        /// the reply.
        /// </summary>
        public void DajSuhlasOsoby()
        {
            try
            {
                Console.WriteLine("Súhlas pacienta.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument request = new XmlDocument();
                // Load throws if the file is missing or malformed, and the catch block converts
                // that exception to ArgumentException.
                request.Load(Presense.hPath);
                // Unlike the other calls, this one passes Properties.PPCType instead of
                // TPPCType.None. The value is read from Properties at call time.
                string xmlStr = helper.CallService(request.InnerXml, "ZapisSuhlasOsobyPrePZS", Properties.PPCType, Properties.TCallType.Sync);

                XDocument doc = XDocument.Parse(xmlStr);
                // Any name table serves here, because the manager only resolves the XPath
                // prefixes. Creating a reader is a way to obtain one for an XDocument.
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("bl", "http://eHealth.gov.sk/SpravaSuhlasov/v1");
                // XPathSelectElement returns null when IdSuhlasu is absent. The following ToString
                // call then throws NullReferenceException, which the catch block turns into an
                // ArgumentException, unlike the methods that check for null and skip.
                XElement xel = doc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/bl:IdSuhlasu", xmlnsManager);
                // XElement.ToString writes the element with its namespace declared on itself, so
                // the reparsed document stands alone with IdSuhlasu as its root.
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the embedded v3 contact-data request and writes three files from the reply. The
        /// first is the decrypted Data, the second is DajPrZS_Response taken from the decrypted
        /// JRUZData, and the third is the plain PreferovaniPracovniciZdravotnejStarostlivosti
        /// element. The files are written in that order, so a failure in a later part leaves the
        /// earlier files on disk.
        /// </summary>
        public void DajKontaktneUdaje()
        {
            try
            {
                Console.WriteLine("Kontaktné údaje pacienta.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                string dataMatchingRuleName = "Requests.EZKO.DajPacientskySumarKontaktneUdaje_v3.xml";
                using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(String.Format("eHealthSVC.{0}", dataMatchingRuleName)))
                {
                    StreamReader sr = new StreamReader(stream);
                    string request = sr.ReadToEnd();
                    string xmlStr = helper.CallService(request, "DajPacientskySumarKontaktneUdaje_v3", Properties.TPPCType.None, Properties.TCallType.Sync);

                    doc.LoadXml(xmlStr);
                    XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.NameTable);
                    xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                    xmlnsManager.AddNamespace("ba", "http://eHealth.gov.sk/EzkPersonalDataManagement/v1");
                    xmlnsManager.AddNamespace("bo", "http://eHealth.gov.sk/EzkJruzAgent/v1");

                    // If the element is absent, itm0 is null and the next line throws. No file is
                    // written in that case, and the later parts are never reached.
                    XmlNode itm0 = doc.SelectSingleNode("/bk:eHtalkMessage/bk:Body/bk:Data/ba:KontaktneUdajePacientskehoSumaraVystup_v3/ba:Data", xmlnsManager);
                    // The element's text must be valid Base64, otherwise FormatException is
                    // thrown. Whitespace such as line breaks inside the text is ignored by
                    // Convert.FromBase64String.
                    Byte[] itm0Byte = Convert.FromBase64String(itm0.InnerText);
                    // The shared crypto controller decrypts the bytes. The result is treated as
                    // UTF-8 XML on the next line.
                    Byte[] itm0CC = helper.GlobalCC.DecryptDataForHealthProfessional(itm0Byte);
                    string data0 = System.Text.Encoding.UTF8.GetString(itm0CC);
                    // The pattern matches xmlns="..." or xmlns:p="..." and xsi="..." or
                    // xsi:p="..." attributes with their values. For example, <a xmlns="urn:x"
                    // xsi:type="T"> becomes <a  >.
                    string pattern = "xmlns(:\\w+)?=\"([^\"]+)\"|xsi(:\\w+)?=\"([^\"]+)\"";
                    // After the strip, unprefixed elements are in no namespace. Parsing then
                    // succeeds only if no element or attribute still uses a prefix whose
                    // declaration was removed.
                    data0 = Regex.Replace(data0, pattern, "");
                    XDocument doc0 = XDocument.Parse(data0);
                    if (doc0 != null)
                    {
                        // The output path is derived by text replacement, e.g.
                        // "out\KontaktneUdaje.xml" becomes "out\KontaktneUdaje_Data.xml". Replace
                        // changes every occurrence of the token in the full path, including
                        // occurrences in folder names.
                        doc0.Save(Program.Response.Replace("KontaktneUdaje", "KontaktneUdaje_Data"));
                        Console.WriteLine(Path.GetFileName(Program.Response.Replace("KontaktneUdaje", "KontaktneUdaje_Data")));
                    }

                    // The JRUZ part is also encrypted and Base64-encoded. It sits one level
                    // deeper, in the agent namespace mapped as "bo".
                    XmlNode itm1 = doc.SelectSingleNode("/bk:eHtalkMessage/bk:Body/bk:Data/ba:KontaktneUdajePacientskehoSumaraVystup_v3/ba:JRUZData/bo:EncryptedBase64Data", xmlnsManager);
                    Byte[] itm1Byte = Convert.FromBase64String(itm1.InnerText);
                    Byte[] itm1CC = helper.GlobalCC.DecryptDataForHealthProfessional(itm1Byte);
                    string data1 = System.Text.Encoding.UTF8.GetString(itm1CC);
                    // Namespaces are not stripped here, so the query below must match the SDS and
                    // JRUZ namespace URIs exactly.
                    XDocument doc1 = XDocument.Parse(data1);
                    XmlNamespaceManager xmlns1 = new XmlNamespaceManager(doc1.CreateReader().NameTable);
                    xmlns1.AddNamespace("bs", "http://eHealth.gov.sk/SDS/v1");
                    xmlns1.AddNamespace("br", "http://eHealth.gov.sk/JRUZ/v1");
                    // The leading "//" lets the SDSEnvelope appear at any depth in the decrypted
                    // document. A missing match gives null, and the ToString call below then
                    // throws.
                    XElement xel1 = doc1.XPathSelectElement("//bs:SDSEnvelope/bs:Data/br:DajPrZS_Response", xmlns1);
                    XDocument idat1 = XDocument.Parse(xel1.ToString());
                    if (idat1 != null)
                    {
                        // For example, "out\KontaktneUdaje.xml" becomes
                        // "out\KontaktneUdaje_JRUZData.xml".
                        idat1.Save(Program.Response.Replace("KontaktneUdaje", "KontaktneUdaje_JRUZData"));
                        Console.WriteLine(Path.GetFileName(Program.Response.Replace("KontaktneUdaje", "KontaktneUdaje_JRUZData")));
                    }

                    // This part is plain XML in the reply and is not decrypted. OuterXml keeps the
                    // element itself as the root of the new document.
                    XmlNode itm2 = doc.SelectSingleNode("/bk:eHtalkMessage/bk:Body/bk:Data/ba:KontaktneUdajePacientskehoSumaraVystup_v3/ba:PreferovaniPracovniciZdravotnejStarostlivosti", xmlnsManager);
                    // The same namespace strip is applied as for the first part, so this file is
                    // also saved without namespaces, under the same condition on remaining
                    // prefixes.
                    string data2 = Regex.Replace(itm2.OuterXml, pattern, "");
                    XmlDocument doc2 = new XmlDocument();
                    doc2.LoadXml(data2);
                    if (doc2 != null)
                    {
                        // For example, "out\KontaktneUdaje.xml" becomes
                        // "out\KontaktneUdaje_PrefZPr.xml".
                        doc2.Save(Program.Response.Replace("KontaktneUdaje", "KontaktneUdaje_PrefZPr"));
                        Console.WriteLine(Path.GetFileName(Program.Response.Replace("KontaktneUdaje", "KontaktneUdaje_PrefZPr")));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// This does the same three-part extraction as DajKontaktneUdaje, but for the v4 service.
        /// The request is read from the file at Presense.hPath instead of an embedded resource, and
        /// the reply paths use the v4 output element.
        /// </summary>
        public void DajKontaktneUdaje_v4()
        {
            try
            {
                Console.WriteLine("Kontaktné údaje pacienta.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument request = new XmlDocument();
                // The file is sent exactly as it is. Its serialized InnerXml, including any XML
                // declaration, becomes the request body.
                request.Load(Presense.hPath);
                string xmlStr = helper.CallService(request.InnerXml, "DajPacientskySumarKontaktneUdaje_v4", Properties.TPPCType.None, Properties.TCallType.Sync);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("ba", "http://eHealth.gov.sk/EzkPersonalDataManagement/v1");
                xmlnsManager.AddNamespace("bo", "http://eHealth.gov.sk/EzkJruzAgent/v1");

                // Each part below runs the same steps as in the v3 method: Base64 decode, decrypt,
                // strip namespaces, parse and save.
                XmlNode itm0 = doc.SelectSingleNode("/bk:eHtalkMessage/bk:Body/bk:Data/ba:KontaktneUdajePacientskehoSumaraVystup_v4/ba:Data", xmlnsManager);
                byte[] itm0Byte = Convert.FromBase64String(itm0.InnerText);
                byte[] itm0CC = helper.GlobalCC.DecryptDataForHealthProfessional(itm0Byte);
                string data0 = System.Text.Encoding.UTF8.GetString(itm0CC);
                string pattern = "xmlns(:\\w+)?=\"([^\"]+)\"|xsi(:\\w+)?=\"([^\"]+)\"";
                data0 = Regex.Replace(data0, pattern, "");
                XDocument doc0 = XDocument.Parse(data0);
                if (doc0 != null)
                {
                    // Here the token is "KontaktneUdaje4", e.g. "out\KontaktneUdaje4.xml" becomes
                    // "out\KontaktneUdaje4_Data.xml". If Program.Response does not contain the
                    // token, the three saves all go to Program.Response and each overwrites the
                    // one before.
                    doc0.Save(Program.Response.Replace("KontaktneUdaje4", "KontaktneUdaje4_Data"));
                    Console.WriteLine(Path.GetFileName(Program.Response.Replace("KontaktneUdaje4", "KontaktneUdaje4_Data")));
                }

                XmlNode itm1 = doc.SelectSingleNode("/bk:eHtalkMessage/bk:Body/bk:Data/ba:KontaktneUdajePacientskehoSumaraVystup_v4/ba:JRUZData/bo:EncryptedBase64Data", xmlnsManager);
                byte[] itm1Byte = Convert.FromBase64String(itm1.InnerText);
                byte[] itm1CC = helper.GlobalCC.DecryptDataForHealthProfessional(itm1Byte);
                string data1 = System.Text.Encoding.UTF8.GetString(itm1CC);
                XDocument doc1 = XDocument.Parse(data1);
                XmlNamespaceManager xmlns1 = new XmlNamespaceManager(doc1.CreateReader().NameTable);
                xmlns1.AddNamespace("bs", "http://eHealth.gov.sk/SDS/v1");
                xmlns1.AddNamespace("br", "http://eHealth.gov.sk/JRUZ/v1");
                XElement xel1 = doc1.XPathSelectElement("//bs:SDSEnvelope/bs:Data/br:DajPrZS_Response", xmlns1);
                XDocument idat1 = XDocument.Parse(xel1.ToString());
                if (idat1 != null)
                {
                    // For example, "out\KontaktneUdaje4.xml" becomes
                    // "out\KontaktneUdaje4_JRUZData.xml".
                    idat1.Save(Program.Response.Replace("KontaktneUdaje4", "KontaktneUdaje4_JRUZData"));
                    Console.WriteLine(Path.GetFileName(Program.Response.Replace("KontaktneUdaje4", "KontaktneUdaje4_JRUZData")));
                }

                XmlNode itm2 = doc.SelectSingleNode("/bk:eHtalkMessage/bk:Body/bk:Data/ba:KontaktneUdajePacientskehoSumaraVystup_v4/ba:PreferovaniPracovniciZdravotnejStarostlivosti", xmlnsManager);
                string data2 = Regex.Replace(itm2.OuterXml, pattern, "");
                XmlDocument doc2 = new XmlDocument();
                doc2.LoadXml(data2);
                if (doc2 != null)
                {
                    // For example, "out\KontaktneUdaje4.xml" becomes
                    // "out\KontaktneUdaje4_PrefZPr.xml".
                    doc2.Save(Program.Response.Replace("KontaktneUdaje4", "KontaktneUdaje4_PrefZPr"));
                    Console.WriteLine(Path.GetFileName(Program.Response.Replace("KontaktneUdaje4", "KontaktneUdaje4_PrefZPr")));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Encrypts an SDS v2 envelope read from a data file and places it as Base64 in the Data
        /// element of the request file. It then sends the request to the v3 write service and saves
        /// the PotvrdenieUlozeniaZmien element of the reply.
        /// </summary>
        public void ZapisKontaktneUdaje()
        {
            try
            {
                Console.WriteLine("Zápis kontaktných údajov pacienta.");
                eHealthHelper helper = new eHealthHelper();

                // The data file path comes from the request path by replacing every "request" with
                // "data", e.g. "C:\x\request\k.xml" becomes "C:\x\data\k.xml". The replacement is
                // case-sensitive, so a path without lowercase "request" loads the request file
                // itself.
                XDocument req = XDocument.Load(Presense.hPath.Replace("request", "data")); 
                XmlNamespaceManager reqns = new XmlNamespaceManager(req.CreateReader().NameTable);
                reqns.AddNamespace("bk", "http://eHealth.gov.sk/SDS/v2");
                // The data file's root must be SDSEnvelope in the SDS v2 namespace. Otherwise rel
                // is null and the ToString call on the next line throws.
                XElement rel = req.XPathSelectElement("/bk:SDSEnvelope", reqns);
                // XElement.ToString writes no XML declaration and indents by default. The
                // encrypted bytes are therefore of this indented form, not the file's raw text.
                string rEl = rel.ToString();

                byte[] encReqElByte = System.Text.Encoding.UTF8.GetBytes(rEl);
                // The envelope is encrypted by the shared crypto controller before it is embedded,
                // and the result is Base64-encoded on the next line so it can travel as text.
                byte[] encReqElCC = helper.GlobalCC.EncryptForNzis(encReqElByte);
                string encReqElStr = Convert.ToBase64String(encReqElCC);

                XmlDocument message = new XmlDocument();
                // The request file is loaded only after encryption has succeeded, so an encryption
                // failure never reaches the network.
                message.Load(Presense.hPath);
                XmlNamespaceManager mes = new XmlNamespaceManager(message.NameTable);
                mes.AddNamespace("bk", "http://eHealth.gov.sk/EzkPersonalDataManagement/v1");
                // The request root must be the v3 input element in the personal-data namespace. If
                // it is not, itemLN is null and the assignment below throws.
                string nodePath = "/bk:KontaktneUdajePacientskehoSumaraVstup_v3/bk:Data";
                XmlNode itemLN = message.SelectSingleNode(nodePath, mes);
                // The Base64 alphabet has no markup characters, so assigning it as InnerXml
                // replaces any existing content of Data with one text node.
                itemLN.InnerXml = encReqElStr;

                // The modified request is sent only in memory. The request file on disk keeps its
                // original Data content.
                string xmlStr = helper.CallService(message.InnerXml, "ZapisPacientskehoSumaruKontaktneUdaje_v3", Properties.TPPCType.None, Properties.TCallType.Sync);
                XDocument doc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("ba", "http://eHealth.gov.sk/EzkPersonalDataManagement/v1");
                // The confirmation element must be present. Otherwise xel is null and the next
                // line throws, which surfaces as ArgumentException.
                XElement xel = doc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:PotvrdenieUlozeniaZmien", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// This does the same encrypt-embed-send sequence as ZapisKontaktneUdaje, with the v4 input
        /// root and the v4 write service.
        /// </summary>
        public void ZapisKontaktneUdaje_v4()
        {
            try
            {
                Console.WriteLine("Zápis kontaktných údajov pacienta.");
                eHealthHelper helper = new eHealthHelper();

                // The data path is derived the same way, by replacing every "request" in
                // Presense.hPath with "data".
                XDocument req = XDocument.Load(Presense.hPath.Replace("request", "data"));
                XmlNamespaceManager reqns = new XmlNamespaceManager(req.CreateReader().NameTable);
                reqns.AddNamespace("bk", "http://eHealth.gov.sk/SDS/v2");
                XElement rel = req.XPathSelectElement("/bk:SDSEnvelope", reqns);
                string rEl = rel.ToString();

                byte[] encReqElByte = System.Text.Encoding.UTF8.GetBytes(rEl);
                byte[] encReqElCC = helper.GlobalCC.EncryptForNzis(encReqElByte);
                string encReqElStr = Convert.ToBase64String(encReqElCC);

                XmlDocument message = new XmlDocument();
                message.Load(Presense.hPath);
                XmlNamespaceManager mes = new XmlNamespaceManager(message.NameTable);
                mes.AddNamespace("bk", "http://eHealth.gov.sk/EzkPersonalDataManagement/v1");
                // Only the root element name differs from the v3 method. A request file with the
                // v3 root yields null here, and the next assignment throws.
                string nodePath = "/bk:KontaktneUdajePacientskehoSumaraVstup_v4/bk:Data";
                XmlNode itemLN = message.SelectSingleNode(nodePath, mes);
                itemLN.InnerXml = encReqElStr;

                string xmlStr = helper.CallService(message.InnerXml, "ZapisPacientskehoSumaruKontaktneUdaje_v4", Properties.TPPCType.None, Properties.TCallType.Sync);
                XDocument doc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("ba", "http://eHealth.gov.sk/EzkPersonalDataManagement/v1");
                XElement xel = doc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:PotvrdenieUlozeniaZmien", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the embedded v3 cancel request for contact data and saves the
        /// PotvrdenieUlozeniaZmien element of the reply.
        /// </summary>
        public void ZrusKontaktneUdaje()
        {
            try
            {
                Console.WriteLine("Zruš kontaktné údaje pacienta.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                string dataMatchingRuleName = "Requests.EZKO.ZrusPacientskySumarKontaktneUdaje_v3.xml";
                using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(String.Format("eHealthSVC.{0}", dataMatchingRuleName)))
                {
                    StreamReader sr = new StreamReader(stream);
                    string request = sr.ReadToEnd();
                    string xmlStr = helper.CallService(request, "ZrusKontaktneUdajePacientskehoSumaru_v3", Properties.TPPCType.None, Properties.TCallType.Sync);

                    XDocument xdoc = XDocument.Parse(xmlStr);
                    XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                    xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                    xmlnsManager.AddNamespace("ba", "http://eHealth.gov.sk/EzkPersonalDataManagement/v1");
                    // Unlike the embedded-resource methods that test for null, this one lets a
                    // missing confirmation element throw at the ToString call below.
                    XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:PotvrdenieUlozeniaZmien", xmlnsManager);
                    XDocument data = XDocument.Parse(xel.ToString());
                    if (data != null)
                    {
                        data.Save(Program.Response);
                        Console.WriteLine(Path.GetFileName(Program.Response));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the file at Presense.hPath unchanged to the v4 cancel operation and saves the
        /// reply's confirmation element.
        /// </summary>
        public void ZrusKontaktneUdaje_v4()
        {
            try
            {
                Console.WriteLine("Zruš kontaktné údaje pacienta.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument message = new XmlDocument();
                message.Load(Presense.hPath);
                
                string xmlStr = helper.CallService(message.InnerXml, "ZrusKontaktneUdajePacientskehoSumaru_v4", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("ba", "http://eHealth.gov.sk/EzkPersonalDataManagement/v1");
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:PotvrdenieUlozeniaZmien", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the file at Presense.hPath to DajPacientskySumarEDS and saves the EHR_EXTRACT
        /// element of the reply.
        /// </summary>
        public void DajEDS()
        {
            try
            {
                Console.WriteLine("Pacientský sumár klinické záznamy.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                doc.Load(Presense.hPath);

                string xmlStr = helper.CallService(doc.InnerXml, "DajPacientskySumarEDS", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                // The namespace value is matched as a literal URI string against the reply's
                // EHR_EXTRACT namespace, so it must stay exactly as written.
                xmlnsManager.AddNamespace("ba", "CEN/13606/RM");
                // A reply without EHR_EXTRACT in that namespace gives null, and the ToString call
                // below throws.
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:EHR_EXTRACT", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the file at Presense.hPath to ZrusZapisZPacientskehoSumaru_v2 and saves the
        /// IdentifikatorZaznamu element returned in the health-record namespace.
        /// </summary>
        public void ZrusZapisEDS()
        {
            try
            {
                Console.WriteLine("Pacientský sumár zruš zápis klinického záznamu.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                doc.Load(Presense.hPath);

                string xmlStr = helper.CallService(doc.InnerXml, "ZrusZapisZPacientskehoSumaru_v2", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("ba", "http://eHealth.gov.sk/EzkHealthRecordManagement/v1");
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:IdentifikatorZaznamu", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the file at Presense.hPath to the v2 health-problem write operation and saves the
        /// ZoznamIdentifikatorZaznamu element of the reply.
        /// </summary>
        public void ZapisZdravotnyProblem()
        {
            try
            {
                Console.WriteLine("Zápis zdravotného problému pacienta.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                doc.Load(Presense.hPath);

                string xmlStr = helper.CallService(doc.InnerXml, "ZapisPacientskehoSumaruZdravotneProblemy_v2", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("ba", "http://eHealth.gov.sk/EzkHealthRecordManagement/v1");
                // The list element is saved whole, so all record identifiers it contains go into
                // the one file.
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:ZoznamIdentifikatorZaznamu", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// This runs the same steps as ZapisZdravotnyProblem against
        /// ZapisPacientskehoSumaruVarovania_v2, and the reply is read from the same element and
        /// namespace.
        /// </summary>
        public void ZapisVarovanie()
        {
            try
            {
                Console.WriteLine("Zápis varovania pre pacienta.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                doc.Load(Presense.hPath);

                string xmlStr = helper.CallService(doc.InnerXml, "ZapisPacientskehoSumaruVarovania_v2", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("ba", "http://eHealth.gov.sk/EzkHealthRecordManagement/v1");
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:ZoznamIdentifikatorZaznamu", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the file at Presense.hPath to VyhladajZaznamyOVysetreniach_v5 and saves the
        /// EHR_EXTRACT element of the reply to Program.Response.
        /// </summary>
        public void DajVysetrenia()
        {
            try
            {
                Console.WriteLine("Vyhľadaj záznamy o vyšetreniach.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                doc.Load(Presense.hPath);

                string xmlStr = helper.CallService(doc.InnerXml, "VyhladajZaznamyOVysetreniach_v5", Properties.TPPCType.None, Properties.TCallType.Sync); 

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("ba", "CEN/13606/RM");
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:EHR_EXTRACT", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Identical to DajVysetrenia except that it calls the _v6 operation. The reply is read
        /// from the same EHR_EXTRACT path.
        /// </summary>
        public void DajVysetrenia_v6()
        {
            try
            {
                Console.WriteLine("Vyhľadaj záznamy o vyšetreniach.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                doc.Load(Presense.hPath);

                string xmlStr = helper.CallService(doc.InnerXml, "VyhladajZaznamyOVysetreniach_v6", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("ba", "CEN/13606/RM");
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:EHR_EXTRACT", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the file at Presense.hPath to VyhladajZaznamyOVysetreniPreZiadatela_v5 and saves
        /// the returned EHR_EXTRACT element.
        /// </summary>
        public void DajVysetreniaPreZiadatela()
        {
            try
            {
                Console.WriteLine("Záznamy o vyšetreniach pre žiadateľa.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                doc.Load(Presense.hPath);

                string xmlStr = helper.CallService(doc.InnerXml, "VyhladajZaznamyOVysetreniPreZiadatela_v5", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("ba", "CEN/13606/RM");
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:EHR_EXTRACT", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// This has the same steps as DajVysetreniaPreZiadatela, against the _v6 operation.
        /// </summary>
        public void DajVysetreniaPreZiadatela_v6()
        {
            try
            {
                Console.WriteLine("Záznamy o vyšetreniach pre žiadateľa.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                doc.Load(Presense.hPath);

                string xmlStr = helper.CallService(doc.InnerXml, "VyhladajZaznamyOVysetreniPreZiadatela_v6", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("ba", "CEN/13606/RM");
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:EHR_EXTRACT", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the file at Presense.hPath to DajZaznamOVysetreni_v5 and saves the returned
        /// EHR_EXTRACT element.
        /// </summary>
        public void DajZaznamOVysetreni()
        {
            try
            {
                Console.WriteLine("Záznam o vyšetrení.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                doc.Load(Presense.hPath);

                string xmlStr = helper.CallService(doc.InnerXml, "DajZaznamOVysetreni_v5", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("ba", "CEN/13606/RM");
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:EHR_EXTRACT", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// This has the same steps as DajZaznamOVysetreni, against the _v6 operation.
        /// </summary>
        public void DajZaznamOVysetreni_v6()
        {
            try
            {
                Console.WriteLine("Záznam o vyšetrení.");
                eHealthHelper helper = new eHealthHelper();

                XmlDocument doc = new XmlDocument();
                doc.Load(Presense.hPath);

                string xmlStr = helper.CallService(doc.InnerXml, "DajZaznamOVysetreni_v6", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("ba", "CEN/13606/RM");
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/ba:EHR_EXTRACT", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the file at Presense.hPath to ZapisZaznamOVysetreni_v5 and saves the
        /// IdZaznamuVysetrenia element returned in the Allocation namespace.
        /// </summary>
        public void ZapisVysetrenie()
        {
            try
            {
                Console.WriteLine("Zápis záznamu o vyšetrení.");
                eHealthHelper helper = new eHealthHelper();
                // Loading with XDocument discards insignificant whitespace by default, so the
                // request is reformatted before sending.
                XDocument doc = XDocument.Load(Presense.hPath);
                
                // XDocument.ToString omits the XML declaration and writes indented output. The
                // service therefore receives the request without a declaration, unlike the methods
                // that send XmlDocument.InnerXml.
                string xmlStr = helper.CallService(doc.ToString(), "ZapisZaznamOVysetreni_v5", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("bl", "http://eHealth.gov.sk/Allocation/v1");
                // The identifier element is looked up in the Allocation namespace, not the
                // health-record namespace used by the other write methods. If it is absent, the
                // following ToString call throws.
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/bl:IdZaznamuVysetrenia", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// This has the same steps as ZapisVysetrenie, against ZapisZaznamOVysetreni_v6.
        /// </summary>
        public void ZapisVysetrenie_v6()
        {
            try
            {
                Console.WriteLine("Zápis záznamu o vyšetrení.");
                eHealthHelper helper = new eHealthHelper();
                XDocument doc = XDocument.Load(Presense.hPath);

                string xmlStr = helper.CallService(doc.ToString(), "ZapisZaznamOVysetreni_v6", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("bl", "http://eHealth.gov.sk/Allocation/v1");
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/bl:IdZaznamuVysetrenia", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sends the file at Presense.hPath to StornujZaznamOVysetreni_v5 and saves the
        /// IdZaznamuVysetrenia element of the reply. The request and reply handling match
        /// ZapisVysetrenie.
        /// </summary>
        public void StornoVysetrenie()
        {
            try
            {
                Console.WriteLine("Storno záznamu o vyšetrení.");
                eHealthHelper helper = new eHealthHelper();
                XDocument doc = XDocument.Load(Presense.hPath);

                string xmlStr = helper.CallService(doc.ToString(), "StornujZaznamOVysetreni_v5", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("bl", "http://eHealth.gov.sk/Allocation/v1");
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/bl:IdZaznamuVysetrenia", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Program.Response));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// This has the same steps as StornoVysetrenie, against StornujZaznamOVysetreni_v6.
        /// </summary>
        public void StornoVysetrenia_v6()
        {
            try
            {
                Console.WriteLine("Storno záznamu o vyšetrení.");
                eHealthHelper helper = new eHealthHelper();
                XDocument doc = XDocument.Load(Presense.hPath);

                string xmlStr = helper.CallService(doc.ToString(), "StornujZaznamOVysetreni_v6", Properties.TPPCType.None, Properties.TCallType.Sync);

                XDocument xdoc = XDocument.Parse(xmlStr);
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xdoc.CreateReader().NameTable);
                xmlnsManager.AddNamespace("bk", "http://eHealth.gov.sk/eHtalkMessage");
                xmlnsManager.AddNamespace("bl", "http://eHealth.gov.sk/Allocation/v1");
                XElement xel = xdoc.XPathSelectElement("/bk:eHtalkMessage/bk:Body/bk:Data/bl:IdZaznamuVysetrenia", xmlnsManager);
                XDocument data = XDocument.Parse(xel.ToString());
                if (data != null)
                {
                    data.Save(Program.Response);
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
