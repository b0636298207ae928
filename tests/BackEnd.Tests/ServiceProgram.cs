using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>eHealthSVC started under Mono from its own copy of the build output, as a user starts it.</summary>
    public sealed class ServiceProgram : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();
        public readonly string Folder = Mono.TempFolder();

        public ServiceProgram(string readers, params string[] staleFiles)
        {
            foreach (string file in new[] { "eHealthSVC.exe", "eHealthSVC.exe.config", "CertificatesDll.dll", "BspConsulting.Security.SmartCards.dll", "Iam.Client.dll" })
                File.Copy(Path.Combine(Mono.Output, file), Path.Combine(Folder, file));
            foreach (string file in staleFiles)
                File.WriteAllText(Path.Combine(Folder, file), "<Presense />");
            var environment = new Dictionary<string, string> { { "SMARTCARD_READERS", readers }, { "NZIS_CERTIFICATE", Mono.Cert("nzis.cer") } };
            process = Mono.Start(Path.Combine(Folder, "eHealthSVC.exe"), environment);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            WaitFor("Komunikácia s NZIS cez");
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>Waits until the program has printed the text as many times as asked.</summary>
        public void WaitFor(string text, int times = 1)
        {
            for (int i = 0; i < 300; i++)
            {
                string printed = Output;
                int count = 0;
                for (int at = printed.IndexOf(text); at >= 0; at = printed.IndexOf(text, at + 1)) count++;
                if (count >= times) return;
                Thread.Sleep(100);
            }
            Assert.Fail("Program did not print: " + text + "\n" + Output);
        }

        /// <summary>Drops &lt;name&gt;_request.xml with the Presense fields given and returns the response or error file.</summary>
        public string Call(string name, string presense)
        {
            string request = Path.Combine(Folder, name + "_request.xml");
            File.WriteAllText(request + ".tmp", "<Presense>" + presense + "</Presense>");
            File.Move(request + ".tmp", request);
            for (int i = 0; i < 300 && File.Exists(request); i++)
                Thread.Sleep(100);
            Assert.False(File.Exists(request), name + " was not taken\n" + Output);
            string error = Path.Combine(Folder, name + "_error.xml");
            return File.Exists(error) ? error : Path.Combine(Folder, name + "_response.xml");
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
    }
}
