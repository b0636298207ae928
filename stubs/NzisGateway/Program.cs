// Stand-in for the national NZIS gateway (the national health services' server, not rebuilt here).
// It hosts the project's own IeHealthSyncService contract with WCF on basicHttpBinding, keeps what
// is written in memory by patient (header IdPrZS, else RcPrZS) and answers each operation from the
// request's header and body. An unknown operation or a missing patient is a fault with a Slovak
// message. Usage: NzisGateway.exe <address> <NZIS .pfx> <health professional's .cer>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using eHealth.MessageClass.External;
using eHealthService;

namespace NzisGateway
{
    class Program
    {
        static void Main(string[] args)
        {
            Gateway gateway = new Gateway(new X509Certificate2(args[1], "", X509KeyStorageFlags.Exportable), new X509Certificate2(args[2]));
            ServiceHost host = new ServiceHost(gateway, new Uri(args[0]));
            host.AddServiceEndpoint(typeof(IeHealthSyncService), new BasicHttpBinding(), "");
            host.Open();
            Console.WriteLine("NzisGateway počúva na {0}.", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    class Record
    {
        public string Id;
        public string Author;
        public XElement Body;
    }

    class Patient
    {
        public XElement ContactData;
        public readonly List<Record> Summary = new List<Record>();
        public readonly List<Record> Examinations = new List<Record>();
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    class Gateway : IeHealthSyncService
    {
        private static readonly XNamespace Jruz = "http://eHealth.gov.sk/JRUZ/v1";
        private static readonly XNamespace Consents = "http://eHealth.gov.sk/SpravaSuhlasov/v1";
        private static readonly XNamespace Allocation = "http://eHealth.gov.sk/Allocation/v1";
        private static readonly XNamespace PersonalData = "http://eHealth.gov.sk/EzkPersonalDataManagement/v1";
        private static readonly XNamespace JruzAgent = "http://eHealth.gov.sk/EzkJruzAgent/v1";
        private static readonly XNamespace HealthRecords = "http://eHealth.gov.sk/EzkHealthRecordManagement/v1";
        private static readonly XNamespace Sds = "http://eHealth.gov.sk/SDS/v1";
        private static readonly XNamespace Ehr = "CEN/13606/RM";

        private readonly X509Certificate2 nzis;
        private readonly X509Certificate2 professional;
        private readonly Dictionary<string, Patient> patients = new Dictionary<string, Patient>();
        private eHtalkMessageHeader header;
        private XElement body;

        public Gateway(X509Certificate2 nzis, X509Certificate2 professional)
        {
            this.nzis = nzis;
            this.professional = professional;
        }

        public eHtalkMessage GetData(eHtalkMessage value)
        {
            header = value.Header;
            body = XElement.Parse(value.Body.Data.Any.OuterXml);
            Console.WriteLine("{0} {1}", header.OperationName, header.MessageId);
            XmlDocument answer = new XmlDocument();
            answer.LoadXml(Answer(header.OperationName).ToString());
            return new eHtalkMessage { Header = header, Body = new eHtalkMessageBody { Data = new eHtalkMessageData { Any = answer.DocumentElement } } };
        }

        private XElement Answer(string operation)
        {
            switch (operation)
            {
                case "DajJRUZIdentifikator_GW_v2":
                    string id = Regex.Replace(header.RcPrZS ?? "", "[^0-9]", "");
                    if (id == "") throw new FaultException("Pacienta nie je možné identifikovať: chýba rodné číslo.");
                    string esid = Convert.ToBase64String(Encoding.UTF8.GetBytes(id));
                    return new XElement(Jruz + "DajJRUZIdentifikator_GW_v2_Response", new XElement(Jruz + "Id", new XElement(Jruz + "extension", esid)));
                case "DajZP_PrZS_GW_v2":
                    Pacient();
                    return new XElement(Jruz + "DajZP_PrZS_GW_v2_Response", PatientIds(Jruz));
                case "ZapisSuhlasOsobyPrePZS":
                    Pacient();
                    return new XElement(Consents + "IdSuhlasu", Guid.NewGuid());
                case "PrevezmiVymennyListok_v6":
                    Pacient();
                    return new XElement(Allocation + "PrevezmiVymennyListok_Response", new XElement(Allocation + "VymennyListok",
                        new XElement(Allocation + "IdVL", header.IdVL), new XElement(Allocation + "OdOd", header.OdOd), PatientIds(Allocation)));
                case "ZapisPacientskehoSumaruKontaktneUdaje_v3":
                case "ZapisPacientskehoSumaruKontaktneUdaje_v4":
                    EnvelopedCms envelope = new EnvelopedCms();
                    envelope.Decode(Convert.FromBase64String(Value("Data")));
                    envelope.Decrypt(new X509Certificate2Collection(nzis));
                    Pacient().ContactData = XElement.Parse(Encoding.UTF8.GetString(envelope.ContentInfo.Content));
                    return new XElement(PersonalData + "PotvrdenieUlozeniaZmien", true);
                case "DajPacientskySumarKontaktneUdaje_v3":
                case "DajPacientskySumarKontaktneUdaje_v4":
                    XElement contactData = Pacient().ContactData;
                    if (contactData == null) throw new FaultException("Pacient nemá zapísané kontaktné údaje.");
                    XElement jruzData = new XElement(Sds + "SDSEnvelope", new XElement(Sds + "Data", new XElement(Jruz + "DajPrZS_Response", PatientIds(Jruz))));
                    return new XElement(PersonalData + ("KontaktneUdajePacientskehoSumaraVystup" + operation.Substring(operation.Length - 3)),
                        new XElement(PersonalData + "Data", ForProfessional(contactData)),
                        new XElement(PersonalData + "JRUZData", new XElement(JruzAgent + "EncryptedBase64Data", ForProfessional(jruzData))),
                        new XElement(PersonalData + "PreferovaniPracovniciZdravotnejStarostlivosti", new XElement(PersonalData + "IdZPr", header.IdZPr)));
                case "ZrusKontaktneUdajePacientskehoSumaru_v3":
                case "ZrusKontaktneUdajePacientskehoSumaru_v4":
                    Pacient().ContactData = null;
                    return new XElement(PersonalData + "PotvrdenieUlozeniaZmien", true);
                case "ZapisPacientskehoSumaruZdravotneProblemy_v2":
                case "ZapisPacientskehoSumaruVarovania_v2":
                    return new XElement(HealthRecords + "ZoznamIdentifikatorZaznamu", new XElement(HealthRecords + "IdentifikatorZaznamu", Keep(Pacient().Summary)));
                case "ZrusZapisZPacientskehoSumaru_v2":
                    return new XElement(HealthRecords + "IdentifikatorZaznamu", Drop(Pacient().Summary, "IdentifikatorZaznamu"));
                case "DajPacientskySumarEDS":
                    return Extract(Pacient().Summary);
                case "ZapisZaznamOVysetreni_v5":
                case "ZapisZaznamOVysetreni_v6":
                    return new XElement(Allocation + "IdZaznamuVysetrenia", Keep(Pacient().Examinations));
                case "StornujZaznamOVysetreni_v5":
                case "StornujZaznamOVysetreni_v6":
                    return new XElement(Allocation + "IdZaznamuVysetrenia", Drop(Pacient().Examinations, "IdZaznamuVysetrenia"));
                case "VyhladajZaznamyOVysetreniach_v5":
                case "VyhladajZaznamyOVysetreniach_v6":
                    return Extract(Pacient().Examinations.Skip(header.RecNo - 1).Take(header.RecCnt));
                case "VyhladajZaznamyOVysetreniPreZiadatela_v5":
                case "VyhladajZaznamyOVysetreniPreZiadatela_v6":
                    return Extract(Pacient().Examinations.Where(r => r.Author == header.IdZPr).Skip(header.RecNo - 1).Take(header.RecCnt));
                case "DajZaznamOVysetreni_v5":
                case "DajZaznamOVysetreni_v6":
                    return Extract(new[] { Find(Pacient().Examinations, Value("IdZaznamuVysetrenia")) });
                case "DajZPr_v1":
                    string idZPr = new eHealthSVC.CertificateSubjectParser(professional.Subject).Id;
                    if (header.IdZPr != idZPr) throw new FaultException(String.Format("Zdravotnícky pracovník {0} nie je v registri.", header.IdZPr));
                    return new XElement(Jruz + "DajZPr_Response", new XElement(Jruz + "IdZPr", idZPr),
                        new XElement(Jruz + "Meno", professional.GetNameInfo(X509NameType.SimpleName, false)));
                case "OverVerziuCiselnikov_v1":
                    // The stand-in keeps every code list at its first version.
                    return new XElement(Jruz + "OverVerziuCiselnikov_v1_Response", body.Elements(Jruz + "KodCiselnika").Select(code =>
                        new XElement(Jruz + "Ciselnik", new XElement(Jruz + "KodCiselnika", code.Value), new XElement(Jruz + "Verzia", 1))));
                default:
                    throw new FaultException(String.Format("Neznáma operácia {0}.", operation));
            }
        }

        private Patient Pacient()
        {
            string key = String.IsNullOrEmpty(header.IdPrZS) ? header.RcPrZS : header.IdPrZS;
            if (String.IsNullOrEmpty(key)) throw new FaultException("Pacient nie je identifikovaný: chýba IdPrZS aj RcPrZS.");
            if (!patients.ContainsKey(key)) patients[key] = new Patient();
            return patients[key];
        }

        private XElement[] PatientIds(XNamespace ns)
        {
            return new[] { new XElement(ns + "IdPrZS", header.IdPrZS), new XElement(ns + "RcPrZS", header.RcPrZS) };
        }

        private string Value(string name)
        {
            XElement element = body.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == name);
            if (element == null) throw new FaultException(String.Format("V požiadavke chýba {0}.", name));
            return element.Value;
        }

        private string Keep(List<Record> records)
        {
            Record record = new Record { Id = Guid.NewGuid().ToString(), Author = header.IdZPr, Body = body };
            records.Add(record);
            return record.Id;
        }

        private static Record Find(List<Record> records, string id)
        {
            Record record = records.FirstOrDefault(r => r.Id == id);
            if (record == null) throw new FaultException(String.Format("Záznam {0} neexistuje.", id));
            return record;
        }

        private string Drop(List<Record> records, string name)
        {
            Record record = Find(records, Value(name));
            records.Remove(record);
            return record.Id;
        }

        private static XElement Extract(IEnumerable<Record> records)
        {
            return new XElement(Ehr + "EHR_EXTRACT", records.Select(r =>
                new XElement(Ehr + "all_compositions", new XElement(Ehr + "rc_id", r.Id), new XElement(Ehr + "author", r.Author), r.Body)));
        }

        private string ForProfessional(XElement data)
        {
            EnvelopedCms envelope = new EnvelopedCms(new ContentInfo(Encoding.UTF8.GetBytes(data.ToString())));
            envelope.Encrypt(new CmsRecipient(professional));
            return Convert.ToBase64String(envelope.Encode());
        }
    }
}
