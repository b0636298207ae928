/*
 * Runs the AddEventLog and PinFix programs under Mono against fresh file-based stores. Each
 * program is run twice on the same stores, so the first run must report a write and the second
 * must report that the entry is already there. A third test runs copies of both programs under
 * another user id and checks that the registry stays untouched.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>AddEventLog and PinFix run as root, each with its own registry hive and event log store.</summary>
    public class AdminProgramsTests
    {
        /// <summary>
        /// MONO_REGISTRY_PATH and MONO_EVENTLOG_TYPE send Mono's registry and event log to these
        /// new folders, so every test starts from empty stores and cannot see another test's
        /// writes.
        /// </summary>
        private static Dictionary<string, string> Stores(out string registry, out string eventLog)
        {
            registry = Mono.TempFolder();
            eventLog = Mono.TempFolder();
            return new Dictionary<string, string> { { "MONO_REGISTRY_PATH", registry }, { "MONO_EVENTLOG_TYPE", "local:" + eventLog } };
        }

        /// <summary>
        /// Checks both the native key and its WOW6432Node twin under LocalMachine, reading each
        /// key's values.xml and looking for the value name and 28800 in its text.
        /// </summary>
        private static void AssertPinFix(string registry)
        {
            foreach (string key in new[] { "software/microsoft/cryptography/calais", "software/wow6432node/microsoft/cryptography/calais" })
            {
                string values = File.ReadAllText(Path.Combine(registry, "LocalMachine", key, "values.xml"));
                Assert.Contains("CardDisconnectPowerDownDelay", values);
                Assert.Contains("28800", values);
            }
        }

        [Fact]
        public void AddEventLog_CreatesSourceAndPinFix_ThenFindsBoth()
        {
            var environment = Stores(out string registry, out string eventLog);
            string exe = Path.Combine(Mono.Output, "AddEventLog.exe");

            string first = Mono.Run(exe, environment);
            Assert.Contains("EventLog pre EhealthCryptoController vytvorený!", first);
            Assert.Contains("Úprava registra prevedená!", first);
            Assert.True(Directory.Exists(Path.Combine(eventLog, "Application", "EhealthCryptoController")));
            AssertPinFix(registry);

            // The second run reuses the same environment, so it sees the first run's writes; this
            // checks that a repeated run reports the entries as present instead of writing them
            // again.
            string second = Mono.Run(exe, environment);
            Assert.Contains("EventLog pre EhealthCryptoController už bol vytvorený.", second);
            Assert.Contains("Register už obsahuje požadovanú úpravu.", second);
        }

        [Fact]
        public void PinFix_WritesValue_ThenFindsIt()
        {
            var environment = Stores(out string registry, out _);
            string exe = Path.Combine(Mono.Output, "PinFix.exe");

            Assert.Contains("Úprava registra prevedená!", Mono.Run(exe, environment));
            AssertPinFix(registry);
            Assert.Contains("Register už obsahuje požadovanú úpravu.", Mono.Run(exe, environment));
        }

        [Fact]
        public void WithoutAdministratorRights_BothSaySoAndWriteNothing()
        {
            var environment = Stores(out string registry, out _);
            environment["HOME"] = Path.GetTempPath();

            // The user runs copies in the temporary folder, since the checkout's folders may be closed to him.
            string programs = Mono.TempFolder();
            foreach (string name in new[] { "AddEventLog.exe", "PinFix.exe" })
                File.Copy(Path.Combine(Mono.Output, name), Path.Combine(programs, name));

            string addEventLog = Mono.Run(Path.Combine(programs, "AddEventLog.exe"), environment, "65534");
            Assert.Contains("Prevedenie príslušnej operácie vyžaduje práva administrátora!", addEventLog);
            string pinFix = Mono.Run(Path.Combine(programs, "PinFix.exe"), environment, "65534");
            Assert.Contains("Úprava registra vyžaduje práva administrátora!", pinFix);
            // PinFix writes under LocalMachine, so a missing folder there shows that neither
            // program wrote to the registry.
            Assert.False(Directory.Exists(Path.Combine(registry, "LocalMachine")));
        }
    }
}
