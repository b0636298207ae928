using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using BspConsulting.Security.SmartCards;
using CertificatesDll;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>CertificatesDll against the smart-card stand-in: each test lays out its own reader folders.</summary>
    public class CertificatesTests
    {
        /// <summary>Points SMARTCARD_READERS at a new folder with one reader per argument, each holding the named .pfx files.</summary>
        internal static string Readers(params string[][] cards)
        {
            string readers = Mono.TempFolder();
            for (int i = 0; i < cards.Length; i++)
            {
                string reader = Directory.CreateDirectory(Path.Combine(readers, "Reader " + i)).FullName;
                foreach (string card in cards[i])
                    File.Copy(Mono.Cert(card), Path.Combine(reader, card));
            }
            Environment.SetEnvironmentVariable("SMARTCARD_READERS", readers);
            return readers;
        }

        [Fact]
        public void HealthProfessional_CertificateAndIdFromCard()
        {
            // The patient card is in the first reader, so the lookup has to go past a card that
            // does not match.
            Readers(new[] { "pacient.pfx" }, new[] { "zpr.pfx" });

            var certificate = SCManager.GetHealthProfessionalCertificate(CertificatePurpose.Authentication, CertificateStoreType.SmartCard);
            Assert.StartsWith("SERIALNUMBER=00020005732, CN=Jan Novak", certificate.Subject);
            Assert.True(certificate.HasPrivateKey);
            // The identifier is the digits of the subject's first comma-separated part:
            // SERIALNUMBER=00020005732 gives 00020005732.
            Assert.Equal("00020005732", SCManager.GetHealthProfessionalId());
            // A department with a hyphen in its name.
            Readers(new[] { "zpr-pomlcka.pfx" });
            Assert.Equal("00020005733", SCManager.GetHealthProfessionalId());
        }

        [Fact]
        public void Patient_CertificateFromCard()
        {
            Readers(new[] { "zpr.pfx" }, new[] { "pacient.pfx" });

            Assert.Contains("OU=Patient", CertificatesHelper.GetPatientCertificate(CertificatePurpose.Authentication, CertificateStoreType.SmartCard).Subject);
            Readers(new[] { "zpr.pfx" });
            // When no patient card is present the patient lookup returns null, whereas the
            // professional lookup throws.
            Assert.Null(CertificatesHelper.GetPatientCertificate(CertificatePurpose.Authentication, CertificateStoreType.SmartCard));
        }

        [Fact]
        public void HealthProfessional_ErrorCascade()
        {
            Func<object> find = () => SCManager.GetHealthProfessionalCertificate(CertificatePurpose.Authentication, CertificateStoreType.SmartCard);

            // Called with no arguments, Readers makes an empty folder, so there is no reader at
            // all. Passing one empty array makes one reader that holds no card.
            Readers();
            Assert.Throws<NoSmartcardReadersException>(find);
            Readers(new string[0]);
            Assert.Throws<SmartCardNotPresentException>(find);
            Readers(new[] { "pacient.pfx" });
            Assert.Contains("Could not find a health professional", Assert.Throws<Exception>(find).Message);
            // The same certificate in two readers is found twice and counts as a duplicate.
            Readers(new[] { "zpr.pfx" }, new[] { "zpr.pfx" });
            Assert.Contains("More than one", Assert.Throws<Exception>(find).Message);
        }

        [Fact]
        public void FindSuitableCertificate_MatchesPurposeByExtendedKeyUsage()
        {
            Readers(new[] { "zpr.pfx", "zpr-podpis.pfx", "zpr-sifrovanie.pfx", "nzis.pfx" });
            // Assert.Single requires each purpose to select exactly one of the card's four
            // certificates.
            Func<CertificatePurpose, string> find = purpose => ((X509Certificate2)Assert.Single(CertificatesHelper.FindSuitableCertificate(SCManager.CertificateSubjectPattern, purpose, CertificateStoreType.SmartCard))).GetNameInfo(X509NameType.SimpleName, false);

            Assert.Equal("Jan Novak", find(CertificatePurpose.Authentication));
            Assert.Equal("Jan Novak podpis", find(CertificatePurpose.Signing));
            Assert.Equal("Jan Novak sifrovanie", find(CertificatePurpose.Encryption));
            // The NZIS certificate has no extended key usage, so no purpose finds it.
            Assert.Empty(CertificatesHelper.FindSuitableCertificate("NZIS", CertificatePurpose.Encryption, CertificateStoreType.SmartCard));
        }
    }
}
