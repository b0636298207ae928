// Stand-in for the BspConsulting smart-card reader library (a device, not rebuilt here).
// Readers are the sub-folders of the folder named by the environment variable SMARTCARD_READERS;
// a card is in a reader while its folder holds a .pfx file (empty password), and the card's
// certificates are those files, with their private keys. ReaderStateChanged is raised with the
// reader's name when a file in a reader folder comes or goes.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace BspConsulting.Security.SmartCards
{
    public enum CertificatePurpose
    {
        Authentication,
        Encryption,
        Signing
    }

    public delegate void SmartcardReaderStateChangeHandler(object sender, SmartCardReaderStateChangedEventArgs args);

    public class SmartCardReaderStateChangedEventArgs : EventArgs
    {
        public SmartCardReaderStateChangedEventArgs(string readerName)
        {
            ReaderName = readerName;
        }

        public string ReaderName { get; }
    }

    public class NoSmartcardReadersException : Exception
    {
        public NoSmartcardReadersException() : base("No smart card reader found.")
        {
        }
    }

    public class SmartCardNotPresentException : Exception
    {
        public SmartCardNotPresentException(string message) : base(message)
        {
        }
    }

    public class SmartCardManager
    {
        private static readonly SmartCardManager manager = new SmartCardManager();
        private readonly FileSystemWatcher watcher;

        private SmartCardManager()
        {
            if (!Directory.Exists(ReadersFolder))
                return;
            watcher = new FileSystemWatcher(ReadersFolder) { IncludeSubdirectories = true };
            watcher.Created += (s, e) => OnReaderChanged(e.FullPath);
            watcher.Deleted += (s, e) => OnReaderChanged(e.FullPath);
            watcher.Renamed += (s, e) => OnReaderChanged(e.FullPath);
            watcher.EnableRaisingEvents = true;
        }

        public static SmartCardManager GetManager()
        {
            return manager;
        }

        public event SmartcardReaderStateChangeHandler ReaderStateChanged;

        private static string ReadersFolder
        {
            get { return Environment.GetEnvironmentVariable("SMARTCARD_READERS") ?? ""; }
        }

        public bool IsSmartcardReaderPresent
        {
            get { return GetAvailableReaders().Length > 0; }
        }

        public bool IsSmartcardPresent
        {
            get { return GetAvailableReaders().Any(CheckIfCardPresent); }
        }

        public string[] GetAvailableReaders()
        {
            if (!Directory.Exists(ReadersFolder))
                return new string[0];
            return Directory.GetDirectories(ReadersFolder).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        public bool CheckIfCardPresent(string reader)
        {
            return SmartCard.HoldsCard(Path.Combine(ReadersFolder, reader));
        }

        public SmartCard GetCard(string reader)
        {
            if (!CheckIfCardPresent(reader))
                throw new SmartCardNotPresentException(String.Format("No smart card in reader {0}.", reader));
            return new SmartCard(Path.Combine(ReadersFolder, reader));
        }

        private void OnReaderChanged(string path)
        {
            string relative = path.Substring(ReadersFolder.Length).TrimStart(Path.DirectorySeparatorChar);
            string reader = relative.Split(Path.DirectorySeparatorChar)[0];
            // Only a file inside a reader folder is a card coming or going.
            if (relative.Length > reader.Length)
                ReaderStateChanged?.Invoke(this, new SmartCardReaderStateChangedEventArgs(reader));
        }
    }

    public class SmartCard : IDisposable
    {
        private readonly string folder;

        internal SmartCard(string folder)
        {
            this.folder = folder;
        }

        internal static bool HoldsCard(string folder)
        {
            return Directory.Exists(folder) && Directory.GetFiles(folder, "*.pfx").Length > 0;
        }

        public bool IsIntroduced
        {
            get { return HoldsCard(folder); }
        }

        public X509Certificate2[] GetAvailableCertificates()
        {
            return Directory.GetFiles(folder, "*.pfx").OrderBy(f => f)
                .Select(f => new X509Certificate2(f, "", X509KeyStorageFlags.Exportable)).ToArray();
        }

        public void Dispose()
        {
        }
    }
}
