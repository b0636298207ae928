/*
 * Process-wide settings kept in static fields of Properties: the environment, connection type,
 * call type and a PPC mode, plus the health professional's identifier, card reader name, card
 * insertion and state strings and authentication certificate. Any code in the program can read or
 * overwrite them, with no locking. ICertificate only declares an Id and Name pair.
 */
using System.Security.Cryptography.X509Certificates;

namespace eHealthSVC
{
    //Typy osobných certifikátov
    internal interface ICertificate
    {
        string Id { get; set; }
        string Name { set; get; }
    }
}

namespace eHealthSVC.Service
{
    //Nastavenie služby
    public class Properties
    {
        public enum TPPCType
        {
            None,
            BOK,
            NOBOK,
            VYZVA
        };

        public enum TConnectionType
        {
            SSL,
            VPN
        };       

        public enum TCallType
        {
            Sync,
            Async
        };

		public enum TEnvirontments
		{
			PROD,
			PREPROD
		};
    	
        /// <summary>
        /// Enum fields without an initializer start at their zero member, so EnvirontmentsType is
        /// PROD, ConnectionType is SSL and CallType is Sync until something assigns them. PPCType
        /// is the only one set explicitly, to None.
        /// </summary>
        public static TEnvirontments EnvirontmentsType;
        public static TConnectionType ConnectionType;
        public static TPPCType PPCType = TPPCType.None;
        public static TCallType CallType;
        //Identifikátor zdravotníckeho pracovníka
        public static string hProIdentifier = "";
        //Meno smart-karty
        public static string hProReaderName = "";
        //Obsahuje informáciu o vkladaní smart-karty
        public static string hProZPrName = "";
        //Obsahuje informáciu o stave smart-karty
        public static string hProCardState = "";
        //Autentifikačný certifikát zdravotníckeho pracovníka
        public static X509Certificate2 hProfCertificate;
    }
}
