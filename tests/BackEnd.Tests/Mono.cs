/*
 * Finds the built programs and certificates, makes fresh temporary folders, and starts programs
 * under mono with standard output and input redirected and extra environment variables set. Start
 * serves programs that keep running, while Run waits for a program to end and returns all it
 * printed. Test parallelization is off for the assembly, so test classes run one after another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>Starts the built programs under Mono, as a user would, and gives the test folders and certificates.</summary>
    static class Mono
    {
        public static string Output = AppDomain.CurrentDomain.BaseDirectory;

        public static string Cert(string name)
        {
            return Path.Combine(Output, "certs", name);
        }

        public static string TempFolder()
        {
            // The N format gives 32 hex digits without hyphens, so each call yields a new, empty
            // folder. Nothing here deletes it.
            string folder = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static Process Start(string exe, IDictionary<string, string> environment, params string[] args)
        {
            // Each argument is wrapped in double quotes so that paths with spaces survive:
            // Start("a b.exe", env, "x") runs mono "a b.exe" "x".
            return Launch("mono", "\"" + exe + "\"" + string.Concat(args.Select(arg => " \"" + arg + "\"")), environment);
        }

        public static Process Launch(string command, string arguments, IDictionary<string, string> environment)
        {
            // Shell execution must be off for the redirection and the environment settings to take
            // effect.
            var info = new ProcessStartInfo(command, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            foreach (var variable in environment)
                info.EnvironmentVariables[variable.Key] = variable.Value;
            return Process.Start(info);
        }

        public static string Run(string exe, IDictionary<string, string> environment, string user = null)
        {
            // A user other than root is not an administrator for Mono.
            string command = user == null ? "mono" : "setpriv";
            // With a user, setpriv sets the real and effective user and group ids and drops
            // supplementary groups before running mono.
            string arguments = (user == null ? "" : "--reuid=" + user + " --regid=" + user + " --clear-groups mono ") + "\"" + exe + "\"";
            using (Process process = Launch(command, arguments, environment))
            {
                process.StandardInput.WriteLine();
                // Output is read to the end before waiting, so a full output pipe cannot stall the
                // program during the wait. After 60 seconds the assertion fails.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output;
            }
        }
    }
}
