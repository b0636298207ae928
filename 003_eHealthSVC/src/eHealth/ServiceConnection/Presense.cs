/*
 * Keeps one process-wide set of service parameters in static fields. SetDefault fills them with
 * fixed starting values, LoadFromXml overwrites them from an XML file with a Presense root, and
 * SaveToXml writes them to a Presense document whose path comes from the input path. Because all
 * state is static, every caller shares the same values. Calling SetDefault before LoadFromXml
 * decides what the three integer fields hold when the file omits them. Both file methods turn any
 * failure into an ArgumentException with a fixed message, dropping the original exception.
 */
using System;
using System.Xml;

using System.Text;

namespace eHealth.ServiceConnection
{
    using System.Xml.Linq;
    using System.Xml.XPath;

    public class Presense
    {
        public static string IdZPr;
        public static string IdOUPZS;
        public static string IdZprSpecializationVer;
        public static string IdZprSpecialization;
        public static string UserContextSpecialization;
        public static string Priezvisko;
        public static string Meno;
        public static string TitulPred;
        public static string TitulZa;
        public static int RecNo;
        public static int RecCnt;
        public static string IdPrZS;
        public static string RcPrZS;
        public static int PPCType;
        public static string OidCV;
        public static string IdVL;
        public static string OdOd;
        public static string hPath;

        /// <summary>
        /// Resets every field. The integer values set here survive a later LoadFromXml whose file
        /// lacks RecNo, RecCnt or PPCType, while the string values do not.
        /// </summary>
        public static void SetDefault()
        {
            IdZPr = "00020005732";
            IdOUPZS = "00020007381";
            IdZprSpecializationVer = "1";
            IdZprSpecialization = "00000461475";
            UserContextSpecialization = "";
            Priezvisko = "";
            Meno = "";
            TitulPred = "";
            TitulZa = "";
            RecNo = 1;
            RecCnt = 15;
            IdPrZS = "";
            RcPrZS = "";
            PPCType = 0;
            OidCV = "";
            IdVL = "";
            OdOd = "VYMENNYLISTOK";
            hPath = "";
        }

        public static void SaveToXml(string FilePath)
        {
            XmlTextWriter Zapisovac = null;
            try
            {
                // Every "_request" in the path becomes "_response", so "c:\x\job_request.xml" is
                // written as "c:\x\job_response.xml". A path without "_request" is used unchanged,
                // so the writer overwrites that same file.
                Zapisovac = new XmlTextWriter(FilePath.Replace("_request", "_response"), Encoding.UTF8);
                Zapisovac.Formatting = Formatting.Indented;

                Zapisovac.WriteStartDocument();

                Zapisovac.WriteStartElement("Presense");

                // The element names match the ones LoadFromXml reads, including "HPath" for hPath,
                // so a saved file can be loaded back field for field.
                Zapisovac.WriteElementString("IdZPr", IdZPr);
                Zapisovac.WriteElementString("IdOUPZS", IdOUPZS);
                Zapisovac.WriteElementString("IdZprSpecializationVer", IdZprSpecializationVer);
                Zapisovac.WriteElementString("IdZprSpecialization", IdZprSpecialization);
                Zapisovac.WriteElementString("UserContextSpecialization", UserContextSpecialization);
                Zapisovac.WriteElementString("Priezvisko", Priezvisko);
                Zapisovac.WriteElementString("Meno", Meno);
                Zapisovac.WriteElementString("TitulPred", TitulPred);
                Zapisovac.WriteElementString("TitulZa", TitulZa);
                Zapisovac.WriteElementString("RecNo", RecNo.ToString());
                Zapisovac.WriteElementString("RecCnt", RecCnt.ToString());
                Zapisovac.WriteElementString("IdPrZS", IdPrZS);
                Zapisovac.WriteElementString("RcPrZS", RcPrZS);
                Zapisovac.WriteElementString("PPCType", PPCType.ToString());
                Zapisovac.WriteElementString("OidCV", OidCV);
                Zapisovac.WriteElementString("IdVL", IdVL);
                Zapisovac.WriteElementString("OdOd", OdOd);
                Zapisovac.WriteElementString("HPath", hPath);

                Zapisovac.WriteEndElement();
                Zapisovac.WriteEndDocument();
            }
            catch
            {
                // Any writer or I/O error is replaced by this ArgumentException, so callers never
                // see the original exception type or message.
                throw new ArgumentException("Chyba pri ukladaní výsledku služby!");
            }
            finally
            {
                // zatvorí otvorené súbory
                if (Zapisovac != null)
                {
                    // This runs after both success and failure. Flush pushes buffered output to
                    // the file, and Close releases the file handle.
                    Zapisovac.Flush();
                    Zapisovac.Close();
                }
            }
        }

        public static void LoadFromXml(string FilePath)
        {
            try
            {
                XDocument vypln = XDocument.Load(FilePath);
                XElement root;

                // If the document root is not named Presense, root is null and the next line
                // throws, which ends in the ArgumentException below.
                root = vypln.XPathSelectElement("/Presense");

                // Casting an absent XElement to string yields null, so a missing element sets its
                // field to null instead of keeping the value from SetDefault.
                IdZPr = (string)root.Element("IdZPr");
                IdOUPZS = (string)root.Element("IdOUPZS");
                IdZprSpecializationVer = (string)root.Element("IdZprSpecializationVer");
                IdZprSpecialization = (string)root.Element("IdZprSpecialization");
                UserContextSpecialization = (string)root.Element("UserContextSpecialization");
                Priezvisko = (string)root.Element("Priezvisko");
                Meno = (string)root.Element("Meno");
                TitulPred = (string)root.Element("TitulPred");
                TitulZa = (string)root.Element("TitulZa");
                // Integer fields are assigned only when their element exists, otherwise they keep
                // their earlier value. Non-numeric text such as "abc" makes the int cast throw,
                // which the catch turns into an ArgumentException.
                if (root.Element("RecNo") != null)
                    RecNo = (int)root.Element("RecNo");
                if (root.Element("RecCnt") != null)
                    RecCnt = (int)root.Element("RecCnt");
                IdPrZS = (string)root.Element("IdPrZS");
                RcPrZS = (string)root.Element("RcPrZS");
                if (root.Element("PPCType") != null)
                    PPCType = (int)root.Element("PPCType");
                OidCV = (string)root.Element("OidCV");
                IdVL = (string)root.Element("IdVL");
                OdOd = (string)root.Element("OdOd");
                hPath = (string)root.Element("HPath");

                // The loaded number is cast to the TPPCType enum, and an enum cast does no range
                // check, so any integer is passed on.
                eHealthSVC.Service.Properties.PPCType = 
                    (eHealthSVC.Service.Properties.TPPCType)PPCType;
            }
            catch
            {
                // This catch also covers a missing file and malformed XML from XDocument.Load,
                // reporting each as the same ArgumentException.
                throw new ArgumentException("Chyba pri načítaní parametrov služby!");
            }
        }
    }
}
