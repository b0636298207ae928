// Stand-in for the national crypto client library (Iam.Client). It does the real cryptography with
// the health professional's authentication certificate from the card, found through CertificatesDll,
// and with the NZIS certificate whose .cer path is in the environment variable NZIS_CERTIFICATE.
using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using BspConsulting.Security.SmartCards;
using CertificatesDll;
using eHealth.Security.Esid;

namespace Iam.Client
{
    public class EhealthCryptoController
    {
        private static X509Certificate2 HealthProfessionalCertificate()
        {
            return SCManager.GetHealthProfessionalCertificate(CertificatePurpose.Authentication, CertificateStoreType.SmartCard);
        }

        public string GetHealthProfessionalIdentifier()
        {
            return SCManager.GetHealthProfessionalId();
        }

        /// <summary>Enveloped XML signature of the whole document with the card's key and its certificate as key info.</summary>
        public string SignXmlDocumentByHealthProfessional(string xml)
        {
            X509Certificate2 certificate = HealthProfessionalCertificate();
            XmlDocument document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml);
            SignedXml signedXml = new SignedXml(document) { SigningKey = certificate.PrivateKey };
            Reference reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return document.OuterXml;
        }

        public byte[] DecryptDataForHealthProfessional(byte[] data)
        {
            EnvelopedCms envelope = new EnvelopedCms();
            envelope.Decode(data);
            envelope.Decrypt(new X509Certificate2Collection(HealthProfessionalCertificate()));
            return envelope.ContentInfo.Content;
        }

        public byte[] EncryptForNzis(byte[] data)
        {
            X509Certificate2 nzis = new X509Certificate2(Environment.GetEnvironmentVariable("NZIS_CERTIFICATE"));
            EnvelopedCms envelope = new EnvelopedCms(new ContentInfo(data));
            envelope.Encrypt(new CmsRecipient(nzis));
            return envelope.Encode();
        }

        /// <summary>An ESID is the base64 of the patient identifier's UTF-8 text; it carries no verification code.</summary>
        public string ExtractPatientIdentifierFromEsid(string esid, out string verificationCode, out CompositionHashCollection compositionHashes, out EsidSignatureStatus signatureStatus)
        {
            verificationCode = null;
            compositionHashes = new CompositionHashCollection();
            signatureStatus = default(EsidSignatureStatus);
            return Encoding.UTF8.GetString(Convert.FromBase64String(esid));
        }
    }
}
