/*
 * Helper routines for the program: checks for a network and for a running VPN adapter, shows or
 * hides the console window, creates the working folder Program.Adresar, and deletes request, error
 * and response files from it. The erase methods list files in that folder, so
 * VytvorPracovnyAdresar has to run before any of them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace eHealthSVC
{
    //Pomocné procedúry programu
    internal static class Procedura
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        //Pripojenie na sieť
        public static bool NetworkIsAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        //Pripojenie cez VPN (Cisco AnyConnect)
        public static bool CheckForVPNInterface()
        {
            // Only an adapter whose status is Up counts, so an installed but disconnected client
            // reads as no VPN; the description match is case-sensitive.
            return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                n.OperationalStatus == OperationalStatus.Up && n.Description.Contains("Cisco AnyConnect"));
        }

        /// <summary>
        /// Shows or hides the Win32 console window; where there is none, as under Mono on Linux, it
        /// does nothing.
        /// </summary>
        public static void SetConsoleWindowVisibility(bool visible)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
            IntPtr hWnd = GetConsoleWindow();
            // A zero handle means the process has no console, so there is nothing to show or hide;
            // 1 shows the window and 0 hides it.
            if (hWnd != IntPtr.Zero) ShowWindow(hWnd, visible ? 1 : 0);
        }

        //Vytvorenie pracovného adresára
        public static void VytvorPracovnyAdresar()
        {
            if (!Directory.Exists(Program.Adresar)) Directory.CreateDirectory(Program.Adresar);
        }

        public static void EraseAllRequests()
        {
            EraseAll("*_request.xml");
        }

        public static void EraseAllErrors()
        {
            EraseAll("*_error.xml");
        }

        public static void EraseAllResults()
        {
            EraseAll("*_response.xml");
        }

        private static void EraseAll(string pattern)
        {
            // Directory.GetFiles throws if Program.Adresar does not exist, so the folder must be
            // created first.
            foreach (string file in Directory.GetFiles(Program.Adresar, pattern)) File.Delete(file);
        }
    }
}
