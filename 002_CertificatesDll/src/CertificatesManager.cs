/*
 * Finds the single health-professional certificate through CertificatesHelper using a fixed
 * subject pattern. An empty result becomes one of three exceptions: no reader, a card present but
 * no matching certificate, or no card. GetHealthProfessionalId takes the authentication
 * certificate from smart cards and keeps only the digits of the first subject component.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using BspConsulting.Security.SmartCards;

namespace CertificatesDll
{
    public class SCManager
    {
        /// <summary>
        /// The first OU may contain letters, digits, hyphens, underscores, spaces, quotes or
        /// commas, and ^.* allows any components before it.
        /// </summary>
        public const string CertificateSubjectPattern = @"^.*OU=[a-z,A-Z,0-9,\-,_, ""]+,\sOU=Zdravotnicky\spracovnik,\sO=NCZI,\sC=SK$";

        public static X509Certificate2 GetHealthProfessionalCertificate(CertificatePurpose purpose, CertificateStoreType storeType)
        {
            SmartCardManager manager = SmartCardManager.GetManager();
            X509Certificate2Collection foundCert = CertificatesHelper.FindSuitableCertificate(CertificateSubjectPattern, purpose, storeType);
            // With no match, the checks run in order: a missing reader, then a card that is
            // present, and otherwise no card at all.
            if (foundCert.Count == 0)
            {
                if (!manager.IsSmartcardReaderPresent)
                {
                    throw new NoSmartcardReadersException();
                }
                if (manager.IsSmartcardPresent)
                {
                    throw new Exception("Could not find a health professional authentication certificate. Please check if an HPRO card is inserted.");
                }
                throw new SmartCardNotPresentException("Health professional smart card not found.");
            }
            if (foundCert.Count > 1)
            {
                throw new Exception("More than one certificates matches to given criteria.");
            }
            if (foundCert.Count == 1)
            {
                return foundCert[0];
            }
            return null;
        }

        public static string GetHealthProfessionalId()
        {
            X509Certificate2 certificate = GetHealthProfessionalCertificate(CertificatePurpose.Authentication, CertificateStoreType.SmartCard);

            if (certificate != null)
            {
                string issuer = certificate.Subject;
                // The subject is split at its first comma and every non-digit is removed from the
                // first part. For example, "CN=AB-12-34, OU=..." gives "1234".
                string uri = issuer.Split(',')[0];
                uri = Regex.Replace(uri, "[^0-9]", "");
                return uri;
            }
            return null;
        }
    }

    public enum CertificateStoreType
    {
        UserStore,
        SmartCard
    }
}
