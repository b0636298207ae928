using System.Text.RegularExpressions;

namespace eHealthSVC
{
    /// <summary>
    /// Reads the professional's identifier from a certificate subject by the rule of
    /// SCManager.GetHealthProfessionalId: the digits of the subject's first comma-separated part.
    /// </summary>
    public class CertificateSubjectParser
    {
        public CertificateSubjectParser(string subject)
        {
            Id = Regex.Replace(subject.Split(',')[0], "[^0-9]", "");
        }

        public string Id { get; }
    }
}
