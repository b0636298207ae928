// Stand-in for the ESID types of the national crypto client library: the stand-in reads no
// composition hashes and checks no ESID signature, so these carry nothing.
namespace eHealth.Security.Esid
{
    public class CompositionHashCollection
    {
    }

    public enum EsidSignatureStatus
    {
    }
}
