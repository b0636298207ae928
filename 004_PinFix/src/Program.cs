using System;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;

namespace PinFix
{
    class Program
    {
        /// <summary>
        /// Under UAC a non-elevated process gets false here even when the user belongs to the
        /// Administrators group.
        /// </summary>
        public static bool IsAnAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }


        /// <summary>
        /// On a 64-bit OS the value counts as present only if both the native and the Wow6432Node
        /// views hold it, because 32-bit and 64-bit processes read different views.
        /// </summary>
        public static bool PinFixExists()
        {
            // Verify that the key exists on 64 bit registries
            if (Environment.Is64BitOperatingSystem)
            {
                // Each read returns null when either the key or the value is missing, so absence
                // in either view makes this false and both views get rewritten. The native path is
                // read in the 64-bit view, which a 32-bit process would otherwise be redirected from.
                var result64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"Software\Microsoft\Cryptography\Calais")?.GetValue(@"CardDisconnectPowerDownDelay");
                var result32 = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Microsoft\Cryptography\Calais", @"CardDisconnectPowerDownDelay", null);

                // The key exists on both architectures, return true
                return result64 != null && result32 != null;
            }

            // The key only exists on the 32-bit registry
            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Cryptography\Calais", @"CardDisconnectPowerDownDelay", null) != null;
        }


        public static void PinFixWrite()
        {
            // Is a 64 bit operating system
            if (Environment.Is64BitOperatingSystem)
            {
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(@"Software\Microsoft\Cryptography\Calais").SetValue(@"CardDisconnectPowerDownDelay", 28800, RegistryValueKind.DWord);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Microsoft\Cryptography\Calais", @"CardDisconnectPowerDownDelay", 28800, RegistryValueKind.DWord);
            }

            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Cryptography\Calais", @"CardDisconnectPowerDownDelay", 28800, RegistryValueKind.DWord);
        }


        public static void CreatePinFix()
        {
            if (!PinFixExists())
            {
                PinFixWrite();
                Console.WriteLine("Úprava registra prevedená!");
            }
            else
            {
                Console.WriteLine("Register už obsahuje požadovanú úpravu.");
            }

            // The success path has no key wait, so this pause keeps the message on screen for 4.5
            // seconds before the console closes.
            Thread.Sleep(4500);
        }


        static void Main(string[] args)
        {
            Console.WriteLine("Úprava registra Windows pre opakované zadávanie PIN kódu ePZP karty");
            Console.WriteLine("");

            // HKEY_LOCAL_MACHINE writes need elevation, so SetValue would throw without this
            // check.
            if (IsAnAdministrator())
            {
                CreatePinFix();
            }
            else
            {
                Console.WriteLine("Úprava registra vyžaduje práva administrátora!");
                Console.WriteLine("Spustite program PinFix.exe ako administrátor.");
                // Waits for a key so the window stays open long enough to read the error.
                Console.ReadKey();
            }
        }
    }
}
