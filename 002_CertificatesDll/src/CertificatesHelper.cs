/*
 * Gathers certificates either from the current user's personal store or from the cards in every
 * smart-card reader, then keeps those whose subject matches a case-insensitive regex and whose key
 * usage and enhanced key usage fit the requested purpose. FindSuitableCertificate returns every
 * match as a collection. GetPatientCertificate applies a fixed subject pattern to that search,
 * returns null when nothing matches and throws when more than one certificate matches. The store
 * is opened read-only and closed before any filtering starts, and each smart card is disposed once
 * its certificates are copied out.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using BspConsulting.Security.SmartCards;

namespace CertificatesDll
{

    public static class CertificatesHelper
    {
        /// <summary>
        /// Returns a new, possibly empty collection in the order of the source array. A certificate
        /// qualifies only if its subject matches the pattern, it has both a key usage and an
        /// enhanced key usage extension, its key usage includes DigitalSignature or
        /// KeyEncipherment, and one of its enhanced key usage OIDs equals the OID chosen for the
        /// purpose.
        /// </summary>
        public static X509Certificate2Collection FindSuitableCertificate(string certificateSubjectPattern, CertificatePurpose certificatePurspose, CertificateStoreType storeType)
        {
            X509Certificate2[] availableCertificates = null;
            switch (storeType)
            {
                case CertificateStoreType.UserStore:
                    availableCertificates = GetCertificateFromStore();
                    break;
                case CertificateStoreType.SmartCard:
                    availableCertificates = GetCertificatesFromSmartcards();
                    break;
                default:
                    break;
            }
            X509Certificate2Collection availableCollection = new X509Certificate2Collection();
            string oid = String.Empty;

            // Each handled purpose maps to one fixed enhanced key usage OID, which is later
            // compared with the certificate's OID values by exact string equality.
            if (certificatePurspose == CertificatePurpose.Authentication)
                oid = "1.3.6.1.5.5.7.3.2";
            else if (certificatePurspose == CertificatePurpose.Encryption)
                oid = "1.3.6.1.4.1.311.10.3.4";
            else if (certificatePurspose == CertificatePurpose.Signing)
                oid = "1.3.6.1.4.1.311.10.3.12";

            try
            {
                foreach (X509Certificate2 certificate in availableCertificates)
                {
                    // The caller's pattern matches anywhere in the subject unless it is anchored.
                    // The patient pattern uses ^ and $, so the whole subject must end with its OU,
                    // O and C parts.
                    if (Regex.IsMatch(certificate.Subject, certificateSubjectPattern, RegexOptions.IgnoreCase))
                    {

                        X509KeyUsageExtension keyUsageExtension = null;
                        X509EnhancedKeyUsageExtension enhancedKeyUsageExtension = null;
                        // When a certificate carries two extensions of the same type, the one seen
                        // last is used.
                        foreach (X509Extension extension in certificate.Extensions)
                        {
                            if (extension is X509KeyUsageExtension)
                            {
                                keyUsageExtension = (X509KeyUsageExtension)extension;
                            }
                            else if (extension is X509EnhancedKeyUsageExtension)
                            {
                                enhancedKeyUsageExtension = (X509EnhancedKeyUsageExtension)extension;
                            }
                        }
                        if (keyUsageExtension != null && enhancedKeyUsageExtension != null)
                        {
                            // Either flag is enough. For example, a certificate with only
                            // KeyEncipherment still passes this test if its enhanced key usage
                            // list contains the purpose OID.
                            if ((keyUsageExtension.KeyUsages & X509KeyUsageFlags.DigitalSignature) == X509KeyUsageFlags.DigitalSignature ||
                                (keyUsageExtension.KeyUsages & X509KeyUsageFlags.KeyEncipherment) == X509KeyUsageFlags.KeyEncipherment)
                            {

                                foreach (System.Security.Cryptography.Oid extendedUsage in enhancedKeyUsageExtension.EnhancedKeyUsages)
                                {
                                    if (extendedUsage.Value == oid)
                                    {
                                        availableCollection.Add(certificate);
                                        // Leaving the loop after the first matching OID means a
                                        // certificate is added at most once.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return availableCollection;
        }

        private static X509Certificate2[] GetCertificateFromStore()
        {
            X509Certificate2[] availableCertificates = null;
            X509Store certificateStore = null;
            try
            {
                // StoreName.My under CurrentUser is the user's personal certificate store.
                certificateStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                certificateStore.Open(OpenFlags.ReadOnly);

                // The certificates are copied into an array sized to Count, so they stay usable
                // after the store is closed in the finally block.
                availableCertificates = new X509Certificate2[certificateStore.Certificates.Count];
                certificateStore.Certificates.CopyTo(availableCertificates, 0);
            }
            catch (Exception ex)
            {
                // Any failure is rewrapped with a readable message, and the original exception is
                // kept as the inner exception.
                throw new Exception(String.Format("Unable to open user certificate store. {0}", ex.Message), ex);
            }
            finally
            {
                if (certificateStore != null)
                    certificateStore.Close();
            }
            return availableCertificates;
        }

        public static X509Certificate2[] GetCertificatesFromSmartcards()
        {
            // When no card is present this returns an empty array rather than null, so callers can
            // iterate over the result without a null check.
            SmartCardManager manager = SmartCardManager.GetManager();

            if (!manager.IsSmartcardPresent)
            {
                return new X509Certificate2[0];
            }
            List<X509Certificate2> certificates = new List<X509Certificate2>();
            string[] smartCardReaders = manager.GetAvailableReaders();
            foreach (string smartCardReader in smartCardReaders)
            {
                // Readers with no card are skipped, and a card whose IsIntroduced is false adds no
                // certificates.
                if (manager.CheckIfCardPresent(smartCardReader))
                {
                    using (SmartCard smartCard = manager.GetCard(smartCardReader))
                    {
                        if (smartCard != null && smartCard.IsIntroduced)
                        {

                            certificates.AddRange(smartCard.GetAvailableCertificates());
                        }
                    }
                }
            }
            return certificates.ToArray();
        }



        public static X509Certificate2 GetPatientCertificate(CertificatePurpose purpose, CertificateStoreType storeType)
        {
            // The subject must end exactly in the patient OU, O and C components. Any preceding
            // components are allowed by ^.*.
            X509Certificate2Collection foundCert = FindSuitableCertificate(@"^.*OU=Patient,\sO=NCZI,\sC=SK$", purpose, storeType);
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
    }
}
