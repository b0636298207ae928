/*
 * Console tool that, when run with administrator rights, registers the EhealthCryptoController
 * event source under the Application log and sets the DWORD CardDisconnectPowerDownDelay to 28800
 * under the Calais key. On 64-bit systems the value goes into both the native and the Wow6432Node
 * views. Each step checks for existing state first and writes only if it is absent, so a rerun
 * just reports what is already there. Both steps write to HKEY_LOCAL_MACHINE, which is why Main
 * checks the role first.
 */
using System;
using System.Security.Principal;

namespace AddEventLog
{
    class Program
    {

        /// <summary>
        /// Checks the role in the current process token, so a non-elevated token reports false even
        /// for a member of the Administrators group.
        /// </summary>
        public static bool IsAnAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// On 64-bit systems it returns true only when both views hold the value. If only one does,
        /// it returns false and PinFixWrite rewrites both.
        /// </summary>
        public static bool PinFixExists()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                // GetValue returns null when the key or the value is absent, so null means "not
                // set" whatever the stored number is. The native path is read in the 64-bit view,
                // which a 32-bit process would otherwise be redirected from.
                var result = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(@"Software\Microsoft\Cryptography\Calais")?.GetValue("CardDisconnectPowerDownDelay");
                // Reads the 32-bit view through its explicit Wow6432Node path.
                var result2 = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Microsoft\Cryptography\Calais", "CardDisconnectPowerDownDelay", null);

                return result != null && result2 != null;
            }
            else
            {
                var result = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Cryptography\Calais", "CardDisconnectPowerDownDelay", null);
                return result != null;
            }
        }

        public static void PinFixWrite()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                // CreateSubKey opens the key or creates it if it is missing, so SetValue works on
                // a clean machine. An existing value is overwritten.
                Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).CreateSubKey(@"Software\Microsoft\Cryptography\Calais").SetValue("CardDisconnectPowerDownDelay", 28800, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Microsoft\Cryptography\Calais", "CardDisconnectPowerDownDelay", 28800, Microsoft.Win32.RegistryValueKind.DWord);
            }
            // Runs on every system. On 64-bit it writes one of the two views already set just
            // above, which is harmless because the value is the same.
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Cryptography\Calais", "CardDisconnectPowerDownDelay", 28800, Microsoft.Win32.RegistryValueKind.DWord);
        }

        public static void CreatePinFix()
        {
            Console.WriteLine("Úprava registra Windows pre opakované zadávanie PIN kódu ePZP karty...");
            if (!PinFixExists())
            {
                PinFixWrite();
                Console.WriteLine("Úprava registra prevedená!");
            }
            else
            {
                Console.WriteLine("Register už obsahuje požadovanú úpravu.");
            }
            Console.WriteLine("");
        }

        public static void CreateEventLog()
        {
            Console.WriteLine("Vytvorenie EventLog pre EhealthCryptoController...");
            string SourceName = "EhealthCryptoController";

            // Both SourceExists and CreateEventSource can need administrator rights, which Main
            // has already confirmed.
            if (!System.Diagnostics.EventLog.SourceExists(SourceName))
            {
                System.Diagnostics.EventLog.CreateEventSource(SourceName, "Application");
                Console.WriteLine("EventLog pre EhealthCryptoController vytvorený!");
            }
            else
            {
                Console.WriteLine("EventLog pre EhealthCryptoController už bol vytvorený.");
            }
            Console.WriteLine("");
        }

        static void Main(string[] args)
        {
            if (IsAnAdministrator())
            {
                CreateEventLog();
                CreatePinFix();
                // Keeps the console open for 6.5 seconds so the messages can be read before the
                // process exits.
                System.Threading.Thread.Sleep(6500);
            }
            else
            {
                Console.WriteLine("Prevedenie príslušnej operácie vyžaduje práva administrátora!");
                Console.WriteLine("Spustite program AddEventLog.exe ako administrátor.");
                // Waits for a key so the error stays visible.
                Console.ReadKey();
            }
        }
    }
}
