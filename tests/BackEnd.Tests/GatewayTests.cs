/*
 * Runs the service program's national-service calls end to end against a gateway program started
 * on a local address. The shared fixture starts the gateway first and the service program second.
 * Each test drops request files through that service program, writes any request body into its own
 * temporary folder, and passes the body's path in the HPath field. Many tests write a record, then
 * read or cancel it, so their steps depend on their order. Tests that store records use patient
 * values of their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The national service calls end to end: request file, eHealthSVC, eHealthHelper, the gateway stand-in, response file.</summary>
    public class GatewayTests : IClassFixture<GatewayTests.Started>
    {
        /// <summary>
        /// Shared by every test of the class. Field initializers run in declaration order, so the
        /// gateway has printed its ready text before the service program starts. Dispose stops the
        /// two programs in the reverse order.
        /// </summary>
        public sealed class Started : IDisposable
        {
            public readonly RunningProgram Gateway = new RunningProgram(Path.Combine(Mono.Output, "NzisGateway.exe"), new Dictionary<string, string>(),
                "NzisGateway počúva", "http://localhost:8733/eHealthSyncService", Mono.Cert("nzis.pfx"), Mono.Cert("zpr.cer"));
            /// <summary>
            /// Readers is given only the card file, so the service starts with the professional's
            /// card inserted.
            /// </summary>
            public readonly ServiceProgram Program = new ServiceProgram(CertificatesTests.Readers(new[] { "zpr.pfx" }));

            public void Dispose()
            {
                Program.Dispose();
                Gateway.Dispose();
            }
        }

        private const string PersonalData = "http://eHealth.gov.sk/EzkPersonalDataManagement/v1";
        private const string HealthRecords = "http://eHealth.gov.sk/EzkHealthRecordManagement/v1";
        private readonly ServiceProgram program;
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test or theory case writes its
        /// bodies into a fresh folder. Same-named body files in different tests never meet.
        /// </summary>
        private readonly string bodies = Mono.TempFolder();

        public GatewayTests(Started started)
        {
            program = started.Program;
        }

        /// <summary>Writes a request body file and returns its path.</summary>
        private string Body(string name, string xml)
        {
            string path = Path.Combine(bodies, name);
            File.WriteAllText(path, xml);
            return path;
        }

        /// <summary>A call for the card's professional and the given patient, with HPath naming the body file.</summary>
        private XElement Call(string name, string patient, string hPath = "", string more = "")
        {
            // The path returned is the error file when the service wrote one. A failed call then
            // yields the error document's root, and a later assertion on names or values fails.
            return XDocument.Load(program.Call("DajPacienta." + name, Presense(patient, hPath) + more)).Root;
        }

        private static string Presense(string patient, string hPath)
        {
            // The card's professional is always sent. For patient P-ZP and no body, the result
            // after IdZPr is <IdPrZS>P-ZP</IdPrZS><HPath></HPath>.
            return "<IdZPr>00020005732</IdZPr><IdPrZS>" + patient + "</IdPrZS><HPath>" + hPath + "</HPath>";
        }

        [Fact]
        public void IdPrZS_IsThePatientIdFromTheEsid()
        {
            // Sends RcPrZS instead of IdPrZS. The expected IdPrZS is RcPrZS with the slash
            // removed: 800101/1234 gives 8001011234.
            string response = program.Call("DajPacienta.IdPrZS", "<IdZPr>00020005732</IdZPr><RcPrZS>800101/1234</RcPrZS>");
            Assert.Equal("8001011234", XDocument.Load(response).Root.Element("IdPrZS").Value);
        }

        [Fact]
        public void PatientNotIdentified_EndsInErrorWithTheGatewaysMessage()
        {
            // An empty RcPrZS must end in the error file, and its ErrorMessage must match the
            // expected text word for word.
            string error = program.Call("DajPacienta.IdPrZS", "<IdZPr>00020005732</IdZPr><RcPrZS />");
            Assert.EndsWith("_error.xml", error);
            Assert.Equal("Pacienta nie je možné identifikovať: chýba rodné číslo.", XDocument.Load(error).Root.Element("ErrorMessage").Value);
        }

        [Fact]
        public void ZP_PrZS_AnswersThePatient()
        {
            XElement answer = Call("ZP_PrZS", "P-ZP");
            Assert.Equal("DajZP_PrZS_GW_v2_Response", answer.Name.LocalName);
            // Children are matched by local name because the answer is namespaced. First throws
            // when no IdPrZS child exists, which fails the test.
            Assert.Equal("P-ZP", answer.Elements().First(e => e.Name.LocalName == "IdPrZS").Value);
        }

        [Fact]
        public void Consents_PredbeznySuhlasAndZapisSuhlasOsoby_GiveNewConsentIds()
        {
            // The preliminary call has no body and the consent write has one. Both answers are an
            // IdSuhlasu root, the first must parse as a GUID, and the two values must differ.
            XElement preliminary = Call("PredbeznySuhlas", "P-SUHLAS");
            XElement consent = Call("ZapisSuhlasOsoby", "P-SUHLAS", Body("suhlas.xml", "<ZapisSuhlasOsobyPrePZS xmlns=\"http://eHealth.gov.sk/SpravaSuhlasov/v1\" />"));

            Assert.True(Guid.TryParse(preliminary.Value, out _));
            Assert.Equal("IdSuhlasu", preliminary.Name.LocalName);
            Assert.Equal("IdSuhlasu", consent.Name.LocalName);
            Assert.NotEqual(preliminary.Value, consent.Value);
        }

        [Fact]
        public void PrevezmiVymennyListok_AnswersTheTicketOfThePatient()
        {
            // Extra fields follow HPath. The answer must start with the ticket id, the OdOd value
            // and the patient, in that order.
            XElement ticket = Call("PrevezmiVymennyListok", "P-VL", more: "<IdVL>VL-42</IdVL><OdOd>VYMENNYLISTOK</OdOd>");
            Assert.Equal(new[] { "VL-42", "VYMENNYLISTOK", "P-VL" }, ticket.Elements().Take(3).Select(e => e.Value));
        }

        [Theory]
        [InlineData("", "3")]
        [InlineData("4", "4")]
        public void KontaktneUdaje_WrittenComeBackDecrypted_ThenAreCancelled(string call, string version)
        {
            // Case "" uses the version-3 bodies and unsuffixed calls, and case 4 uses calls
            // suffixed 4. The patient carries the version, so the two cases write to different
            // patients.
            string patient = "P-KONTAKT" + version;
            string request = Body("kontakt" + version + "-request.xml", "<KontaktneUdajePacientskehoSumaraVstup_v" + version + " xmlns=\"" + PersonalData + "\"><Data /></KontaktneUdajePacientskehoSumaraVstup_v" + version + ">");
            Body("kontakt" + version + "-data.xml", "<SDSEnvelope xmlns=\"http://eHealth.gov.sk/SDS/v2\"><Telefon>0900123456</Telefon></SDSEnvelope>");
            // Only version 4 sends bodies for the read and cancel calls. Version 3 sends those
            // calls with an empty HPath.
            string read = version == "4" ? Body("daj.xml", "<DajPacientskySumarKontaktneUdaje_v4 xmlns=\"" + PersonalData + "\" />") : "";
            string cancel = version == "4" ? Body("zrus.xml", "<ZrusKontaktneUdajePacientskehoSumaru_v4 xmlns=\"" + PersonalData + "\" />") : "";

            Assert.Equal("PotvrdenieUlozeniaZmien", Call("ZapisKontaktneUdaje" + call, patient, request).Name.LocalName);
            // Called directly because this read leaves several response files in the service
            // folder, each named after the call with its own suffix.
            program.Call("DajPacienta.KontaktneUdaje" + call, Presense(patient, read));
            string files = Path.Combine(program.Folder, "DajPacienta.KontaktneUdaje" + call);
            // The telephone written in the data envelope must come back readable in the Data
            // response. The other two responses must name the patient and the card's professional.
            Assert.Equal("0900123456", XDocument.Load(files + "_Data_response.xml").Root.Element("Telefon").Value);
            Assert.Contains(">" + patient + "<", File.ReadAllText(files + "_JRUZData_response.xml"));
            Assert.Contains("00020005732", File.ReadAllText(files + "_PrefZPr_response.xml"));

            Assert.Equal("PotvrdenieUlozeniaZmien", Call("ZrusKontaktneUdaje" + call, patient, cancel).Name.LocalName);
            // Once the contact data is cancelled, the read answers with a message in the root's
            // text instead of data.
            Assert.Equal("Pacient nemá zapísané kontaktné údaje.", Call("KontaktneUdaje" + call, patient, read).Value);
        }

        [Fact]
        public void EDS_WrittenProblemAndWarningAreListed_ThenOneIsCancelled()
        {
            // The answer's text is the problem's id, kept so that only this record is cancelled
            // later.
            string problem = Call("ZapisZdravotnyProblem", "P-EDS", Body("problem.xml", "<ZapisPacientskehoSumaruZdravotneProblemy_v2 xmlns=\"" + HealthRecords + "\"><Problem>Hypertenzia</Problem></ZapisPacientskehoSumaruZdravotneProblemy_v2>")).Value;
            Call("ZapisVarovanie", "P-EDS", Body("varovanie.xml", "<ZapisPacientskehoSumaruVarovania_v2 xmlns=\"" + HealthRecords + "\"><Varovanie>Alergia na penicilin</Varovanie></ZapisPacientskehoSumaruVarovania_v2>"));
            string eds = Body("eds.xml", "<DajPacientskySumarEDS xmlns=\"" + HealthRecords + "\" />");

            string extract = Call("EDS", "P-EDS", eds).ToString();
            Assert.Contains("Hypertenzia", extract);
            Assert.Contains("Alergia na penicilin", extract);

            string cancel = Body("zrus-eds.xml", "<ZrusZapisZPacientskehoSumaru_v2 xmlns=\"" + HealthRecords + "\"><IdentifikatorZaznamu>" + problem + "</IdentifikatorZaznamu></ZrusZapisZPacientskehoSumaru_v2>");
            // Cancelling returns the id it cancelled. The next extract must lose the problem but
            // keep the warning.
            Assert.Equal(problem, Call("ZrusZapisEDS", "P-EDS", cancel).Value);
            extract = Call("EDS", "P-EDS", eds).ToString();
            Assert.DoesNotContain("Hypertenzia", extract);
            Assert.Contains("Alergia na penicilin", extract);
        }

        [Theory]
        [InlineData("", "StornoVysetrenie", "5")]
        [InlineData("6", "StornoVysetrenia6", "6")]
        public void Vysetrenia_WrittenRecordIsFound_ThenGoneAfterStorno(string call, string storno, string version)
        {
            // The storno call name does not follow the call suffix (StornoVysetrenie for version
            // 5, StornoVysetrenia6 for version 6), so it comes as its own parameter.
            string patient = "P-VYS" + version;
            string record = Call("ZapisVysetrenie" + call, patient, Body("vysetrenie.xml", "<ZapisZaznamOVysetreni_v" + version + " xmlns=\"http://eHealth.gov.sk/Allocation/v1\"><Nalez>Bez nalezu</Nalez></ZapisZaznamOVysetreni_v" + version + ">")).Value;
            // One body names the record for both the fetch by id and the storno.
            string named = Body("id.xml", "<Vstup xmlns=\"http://eHealth.gov.sk/Allocation/v1\"><IdZaznamuVysetrenia>" + record + "</IdZaznamuVysetrenia></Vstup>");
            string search = Body("hladaj.xml", "<VyhladajZaznamyOVysetreniach_v" + version + " xmlns=\"http://eHealth.gov.sk/Allocation/v1\" />");

            // Before storno, the record must show up in the plain search, the fetch by id and the
            // search for the requester.
            Assert.Contains(record, Call("Vysetrenia" + call, patient, search).ToString());
            Assert.Contains("Bez nalezu", Call("Vysetrenie" + call, patient, named).ToString());
            Assert.Contains(record, Call("VysetreniaPreZiadatela" + call, patient, search).ToString());

            Assert.Equal(record, Call(storno, patient, named).Value);
            Assert.DoesNotContain(record, Call("Vysetrenia" + call, patient, search).ToString());
        }

        [Fact]
        public void IdentifikacneUdaje_AnswerTheCardsProfessional()
        {
            // A DajZdravotnika call carries no patient field, so it is built here rather than
            // through Call.
            string response = program.Call("DajZdravotnika.IdentifikacneUdaje", "<IdZPr>00020005732</IdZPr><HPath>" + Body("zpr.xml", "<DajZPr_v1 xmlns=\"http://eHealth.gov.sk/JRUZ/v1\" />") + "</HPath>");
            XElement answer = XDocument.Load(response).Root;
            // Exactly two children are expected: the card's identifier, then the professional's
            // name.
            Assert.Equal(new[] { "00020005732", "Jan Novak" }, answer.Elements().Select(e => e.Value));
        }

        [Fact]
        public void Ciselnik_OverVerziu_NamesEachCodeListWithItsVersion()
        {
            // Call returns the response path whenever no error file exists once the request is
            // taken, so this file may not be written yet.
            string response = program.Call("Ciselnik.OverVerziu", "<IdZPr>00020005732</IdZPr>");
            // Polls up to 100 times, 100 ms apart, about 10 seconds. If the file never appears,
            // ReadAllText throws and the test fails.
            for (int i = 0; i < 100 && !File.Exists(response); i++)
                Thread.Sleep(100);
            string answer = File.ReadAllText(response);
            Assert.Contains("Diagnozy", answer);
            Assert.Contains("Lieky", answer);
        }
    }
}
