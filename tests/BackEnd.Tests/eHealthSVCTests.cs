/*
 * Checks the service program's local work with the professional's card inserted. The tests cover
 * startup reading the card and clearing stale files, answering the card's identifier, signing
 * prescription records, and turning a failing request into an error file. One program, started
 * with a card file and three stale files, is shared by the first class's tests. The card event
 * test starts its own program with no card, then adds and removes a card file and waits for the
 * program to notice each change.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The local jobs of eHealthSVC, through the running program with the professional's card inserted.</summary>
    public class eHealthSVCTests : IClassFixture<eHealthSVCTests.Started>
    {
        public sealed class Started : IDisposable
        {
            /// <summary>
            /// These three Stary_ files must be gone once the program has started.
            /// </summary>
            public readonly ServiceProgram Program = new ServiceProgram(CertificatesTests.Readers(new[] { "zpr.pfx" }),
                "Stary_request.xml", "Stary_error.xml", "Stary_response.xml");

            public void Dispose()
            {
                Program.Dispose();
            }
        }

        private readonly ServiceProgram program;

        public eHealthSVCTests(Started started)
        {
            program = started.Program;
        }

        [Fact]
        public void Start_ReadsCardAndRemovesOldFiles()
        {
            // The constructor waited only for the ready text, so the card message is waited for
            // here.
            program.WaitFor("Karta zdravotníckeho pracovníka.");
            Assert.Contains("Komunikácia s NZIS cez SSL.", program.Output);
            Assert.Empty(Directory.GetFiles(program.Folder, "Stary_*"));
        }

        [Fact]
        public void IdZPr_AnswersTheCardsIdentifier()
        {
            string response = program.Call("DajZdravotnika.IdZPr", "<IdZPr />");
            Assert.Equal("00020005732", XDocument.Load(response).Root.Element("IdZPr").Value);
        }

        [Theory]
        [InlineData("eRecept.V4.SignPredpis", "UlozPreskripcnyZaznam", "PreskripcnyZaznam")]
        [InlineData("eRecept.V5.SignPredpis", "UlozPreskripcnyZaznam", "PreskripcnyZaznam")]
        [InlineData("eRecept.V4.SignStorno", "StornujPreskripcnyZaznam", "UdajeStornoPZS")]
        [InlineData("eRecept.V5.SignStorno", "StornujPreskripcnyZaznam", "UdajeStornoPZS")]
        [InlineData("eRecept.V4.SignZneplat", "ZneplatniPreskripcnyZaznam", "UdajePreZneplatnenie")]
        [InlineData("eRecept.V5.SignZneplat", "ZneplatniPreskripcnyZaznam", "UdajePreZneplatnenie")]
        public void Sign_RecordSignedByTheCard(string call, string operation, string record)
        {
            string body = Path.Combine(program.Folder, call + ".xml");
            File.WriteAllText(body, "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>" +
                "<" + operation + " xmlns=\"http://b2b.ezdravie.sk/v4\"><Vstup><" + record + "><Liek>Paralen 500</Liek></" + record + "></Vstup></" + operation + ">" +
                "</SOAP-ENV:Body></SOAP-ENV:Envelope>");

            string response = program.Call(call, "<HPath>" + body + "</HPath>");

            var card = new X509Certificate2(Mono.Cert("zpr.cer"));
            // Both the request body and the response are checked, so the signed record must be
            // present in each file.
            foreach (string signedFile in new[] { body, response })
            {
                // Whitespace is preserved because reformatting would change the signed content and
                // fail the digest check.
                var file = new XmlDocument { PreserveWhitespace = true };
                file.Load(signedFile);
                var signed = new XmlDocument { PreserveWhitespace = true };
                // The record is copied into a document of its own, and the first XML-DSig
                // Signature in it is checked against that document.
                signed.LoadXml(file.SelectSingleNode("//*[local-name()='" + record + "']").OuterXml);
                var signature = new SignedXml(signed);
                signature.LoadXml((XmlElement)signed.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
                // Passing true checks the signature with the card certificate's key only, without
                // validating a certificate chain.
                Assert.True(signature.CheckSignature(card, true), signedFile);
                Assert.Contains("Paralen 500", signed.OuterXml);
            }
        }

        [Fact]
        public void FailingRequest_LeavesErrorFileAndIsRemoved()
        {
            // HPath names a file that is never written, so the call must fail. Call has already
            // asserted that the request file was taken.
            string error = program.Call("eRecept.V5.SignStorno", "<HPath>" + Path.Combine(program.Folder, "chyba.xml") + "</HPath>");

            Assert.EndsWith("_error.xml", error);
            Assert.Contains("chyba.xml", XDocument.Load(error).Root.Element("ErrorMessage").Value);
        }
    }

    public class CardEventsTests
    {
        [Fact]
        public void CardPutIntoReaderLater_IsRead_AndTakingItOut_ClearsIdentity()
        {
            // An empty card list gives a readers folder with no card, so the program starts
            // without one.
            string readers = CertificatesTests.Readers(new string[0]);
            using (var program = new ServiceProgram(readers))
            {
                program.WaitFor("Nie je vložená karta zdravotníckeho pracovníka!");
                string card = Path.Combine(readers, "Reader 0", "zpr.pfx");
                // Copied under a temporary name and then moved, so the card file appears in the
                // reader folder in one step.
                File.Copy(Mono.Cert("zpr.pfx"), Path.Combine(readers, "zpr.tmp"));
                File.Move(Path.Combine(readers, "zpr.tmp"), card);
                program.WaitFor("Karta zdravotníckeho pracovníka.");

                string response = program.Call("DajZdravotnika.IdZPr", "<IdZPr />");
                Assert.Equal("00020005732", XDocument.Load(response).Root.Element("IdZPr").Value);

                File.Delete(card);
                // Waits for a second occurrence because the first no-card message was printed at
                // start and WaitFor counts all output.
                program.WaitFor("Nie je vložená karta zdravotníckeho pracovníka!", 2);
            }
        }
    }
}
