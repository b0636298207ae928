/*
 * Starts programs under mono and collects their standard output as it arrives, so tests can wait
 * for a line and read everything printed. The service program runs from its own temporary copy of
 * the build output, optionally seeded with stale files. It gets the readers folder and a
 * certificate path through environment variables. Its Call drops a request file into that folder,
 * waits for the program to take it, and returns the path of the error file or the response file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>A program started under Mono whose output is kept as it comes.</summary>
    public class RunningProgram : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        public RunningProgram(string exe, IDictionary<string, string> environment, string started, params string[] args)
        {
            process = Mono.Start(exe, environment, args);
            // The handler runs on another thread while tests read Output, so both sides lock the
            // builder. At end of stream Data is null, and AppendLine adds an empty line.
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            // The constructor returns only once the ready text is printed, or it fails the test
            // after about 30 seconds.
            WaitFor(started);
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>Waits until the program has printed the text as many times as asked.</summary>
        public void WaitFor(string text, int times = 1)
        {
            // Up to 300 checks, 100 ms apart, about 30 seconds.
            for (int i = 0; i < 300; i++)
            {
                string printed = Output;
                int count = 0;
                // Counts every occurrence in all output since start, overlaps included. So times =
                // 2 waits for the second printing overall, not the second one after this call.
                for (int at = printed.IndexOf(text); at >= 0; at = printed.IndexOf(text, at + 1)) count++;
                if (count >= times) return;
                Thread.Sleep(100);
            }
            Assert.Fail("Program did not print: " + text + "\n" + Output);
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
    }

    /// <summary>eHealthSVC started under Mono from its own copy of the build output, as a user starts it.</summary>
    public sealed class ServiceProgram : RunningProgram
    {
        public readonly string Folder;

        /// <summary>
        /// Copies the build output first, then passes the copied exe to the private constructor.
        /// </summary>
        public ServiceProgram(string readers, params string[] staleFiles) : this(Copy(staleFiles), readers)
        {
        }

        private ServiceProgram(string exe, string readers) : base(exe, new Dictionary<string, string>
            { { "SMARTCARD_READERS", readers }, { "NZIS_CERTIFICATE", Mono.Cert("nzis.cer") } }, "Komunikácia s NZIS cez")
        {
            Folder = Path.GetDirectoryName(exe);
        }

        private static string Copy(string[] staleFiles)
        {
            string folder = Mono.TempFolder();
            foreach (string file in new[] { "eHealthSVC.exe", "eHealthSVC.exe.config", "CertificatesDll.dll", "BspConsulting.Security.SmartCards.dll", "Iam.Client.dll" })
                File.Copy(Path.Combine(Mono.Output, file), Path.Combine(folder, file));
            // Stale files exist before start, so a test can check that the program removes them.
            foreach (string file in staleFiles)
                File.WriteAllText(Path.Combine(folder, file), "<Presense />");
            return Path.Combine(folder, "eHealthSVC.exe");
        }

        /// <summary>Drops &lt;name&gt;_request.xml with the Presense fields given and returns the response or error file.</summary>
        public string Call(string name, string presense)
        {
            string request = Path.Combine(Folder, name + "_request.xml");
            // Written under a .tmp name and then renamed, so the request appears under its watched
            // name only when it is complete.
            File.WriteAllText(request + ".tmp", "<Presense>" + presense + "</Presense>");
            File.Move(request + ".tmp", request);
            // Taking the request removes the file. Up to 300 checks, 100 ms apart.
            for (int i = 0; i < 300 && File.Exists(request); i++)
                Thread.Sleep(100);
            Assert.False(File.Exists(request), name + " was not taken\n" + Output);
            string error = Path.Combine(Folder, name + "_error.xml");
            // The response path is returned even when that file does not exist yet.
            return File.Exists(error) ? error : Path.Combine(Folder, name + "_response.xml");
        }
    }
}
