/*
 * Runs as a tray-resident console process that polls its own executable directory for request XML
 * files, hands each one to an eHealth service wrapper, and passes any failure to ResponseError.
 * Main allows only one instance by means of a named mutex. It picks VPN or SSL once, based on
 * whether a VPN interface is present, and identifies the health professional's smart card. It then
 * starts a 1600 ms timer whose callback, SledujAdresar, handles at most one request per tick. Card
 * identity lives in shared Properties fields: OverKartu and TestujKartu write them, and each
 * request checks them. Request data travels through the shared Presense object and the public
 * Request, Response and Error paths.
 */
using BspConsulting.Security.SmartCards;
using CertificatesDll;
using eHealth.ServiceConnection;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using eHealthSVC.Service;

namespace eHealthSVC
{
    class Program
    {
        /// <summary>
        /// One smart card manager is shared by the startup scan, the per-reader presence checks and
        /// the ReaderStateChanged subscription made in Main.
        /// </summary>
        private static SmartCardManager scm = SmartCardManager.GetManager();
        /// <summary>
        /// Holds the file name, without its directory, of the request being processed.
        /// SledujAdresar compares it verbatim with the known request names to choose the service
        /// call.
        /// </summary>
        private static string Sluzba = "";
        /// <summary>
        /// Full path of the current request file. Response and Error are derived from it by
        /// replacing "_request", and service classes such as Ciselnik write to Program.Response
        /// directly.
        /// </summary>
        public static string Request = "";
        public static string Response = "";
        public static string Error = "";
        /// <summary>
        /// The directory of the running assembly. SledujAdresar scans this directory for request
        /// files, not the current working directory.
        /// </summary>
        public static string Adresar = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// The tray icon carries every balloon notification and the context menu. It is the only UI
        /// the user sees while the console window is hidden.
        /// </summary>
        private static NotifyIcon notifyIcon = new NotifyIcon();
        /// <summary>
        /// Assigned only when this process creates the named mutex, so Main releases it only in
        /// that case.
        /// </summary>
        private static Mutex mutex;
        /// <summary>
        /// The polling timer. SledujAdresar disables it while one request is handled and re-enables
        /// it in its finally block.
        /// </summary>
        private static System.Timers.Timer aTimer;

        /// <summary>
        /// Returns true when no mutex named "eHealthSvc" exists yet. In that case OpenExisting
        /// throws, and the catch creates the mutex with initial ownership and keeps it in the
        /// static field for the rest of the process lifetime.
        /// </summary>
        private static Boolean IsSingleInstance()
        {
            // Check if the named system mutex is created.
            try
            {
                Mutex.OpenExisting("eHealthSvc");
            }
            catch
            {
                mutex = new Mutex(true, "eHealthSvc");
                return true;
            }
            // OpenExisting succeeded, so another instance holds the name and Main returns
            // immediately.
            return false;
        }

        /// <summary>
        /// At startup, when any card is present, tries each reader that reports a card and stops at
        /// the first one for which OverKartu succeeded. Success is detected by a non-empty
        /// hProReaderName, because OverKartu clears that field on failure. With no card present,
        /// only hProCardState changes and a warning is shown.
        /// </summary>
        private static void IdentifikujKartu()
        {
            if (scm.IsSmartcardPresent)
            {
                string[] ReaderList = scm.GetAvailableReaders();
                foreach (string ReaderName in ReaderList)
                {
                    if (scm.CheckIfCardPresent(ReaderName))
                    {
                        OverKartu(ReaderName);
                        if (Properties.hProReaderName != "") break;
                    }
                }
            }
            else
            {
                Properties.hProCardState = "Nie je vložená karta zdravotníckeho pracovníka!";
                notifyIcon.ShowBalloonTip(20, Console.Title, Properties.hProCardState, ToolTipIcon.Warning);
                Console.WriteLine(Properties.hProCardState);
            }
            // Processes the Windows Forms messages pending on the current thread, such as the
            // balloon tips just queued.
            Application.DoEvents();
        }

        /// <summary>
        /// Reads the authentication certificate through SCManager and fills the Properties fields
        /// that identify the professional. The ReaderName argument is only recorded, not used for
        /// the lookup. For example, a certificate simple name "ABC DEF" is lowercased and then
        /// title-cased with the current culture, giving hProZPrName "Abc Def". On any exception all
        /// identity fields are reset to empty and the exception message becomes the card state, so
        /// callers can test hProReaderName or hProIdentifier for success.
        /// </summary>
        private static void OverKartu(string ReaderName)
        {
            try
            {
                Console.WriteLine("Načítanie karty...");
                Properties.hProCardState = "Karta zdravotníckeho pracovníka.";
                Properties.hProfCertificate = SCManager.GetHealthProfessionalCertificate(CertificatePurpose.Authentication, CertificateStoreType.SmartCard);
                var zprCert = new ZprCertificate(Properties.hProfCertificate);
                Properties.hProIdentifier = zprCert.Id;
                Properties.hProReaderName = ReaderName;
                Properties.hProZPrName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(zprCert.Name.ToLower());
                notifyIcon.ShowBalloonTip(4, "Načítanie karty", String.Format("{0} {1}", Properties.hProCardState, Properties.hProZPrName), ToolTipIcon.None);
                Console.WriteLine(Properties.hProCardState);
            }
            catch (Exception ex)
            {
                // Clearing these fields makes IdentifikujKartu move on to the next reader and
                // makes the wait loop in SledujAdresar treat the card as absent.
                Properties.hProIdentifier = "";
                Properties.hProReaderName = "";
                Properties.hProZPrName = "";
                Properties.hProCardState = ex.Message;
                notifyIcon.ShowBalloonTip(10, "Načítanie karty", Properties.hProCardState, ToolTipIcon.Error);
                Console.WriteLine(Properties.hProCardState);
            }
        }

        /// <summary>
        /// Handles reader state changes. A reader with a card is read only while no card is
        /// identified yet. Otherwise, if the event comes from the reader stored in hProReaderName,
        /// the identity is cleared. This also happens when that reader still reports a card,
        /// because the first test fails once hProReaderName is set. Events from other readers, and
        /// events with an empty reader name, change nothing while a card is identified.
        /// </summary>
        private static void TestujKartu(object sender, SmartCardReaderStateChangedEventArgs arg)
        {
            if (arg.ReaderName.Length > 0)
            {
                if (scm.CheckIfCardPresent(arg.ReaderName) && (Properties.hProReaderName == ""))
                {
                    OverKartu(arg.ReaderName);
                }
                else if (arg.ReaderName == Properties.hProReaderName)
                {
                    Properties.hProCardState = "Nie je vložená karta zdravotníckeho pracovníka!";
                    Properties.hProIdentifier = "";
                    Properties.hProZPrName = "";
                    Properties.hProReaderName = "";
                    notifyIcon.ShowBalloonTip(20, Console.Title, Properties.hProCardState, ToolTipIcon.Warning);
                    Console.WriteLine(Properties.hProCardState);
                }
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Blocks until the identifier of the inserted card equals Presense.IdZPr, so it must be
        /// called after Presense.LoadFromXml. It asks the user every 4.5 s: OK waits and retries,
        /// Cancel throws, and SledujAdresar catches the exception. The loop can end only when
        /// hProIdentifier changes, which in this file happens in OverKartu and TestujKartu.
        /// </summary>
        private static void KontrolaIdZPr()
        {
            DialogResult result;
            String sCardWarning = "Karta neidentifikovaného zdravotníckeho pracovníka!";
            String sErrStrings01 = "Vožte kartu identifikovaného zdravotníckeho pracovníka.";
            String sErrStrings02 = "Služby NZIS nie sú prístupné.";
            while (Properties.hProIdentifier != Presense.IdZPr)
            {
                result = MessageBox.Show(sCardWarning + "\r\n" + sErrStrings01, Console.Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.Cancel) throw new ArgumentException(sCardWarning + " " + sErrStrings02);
                Thread.Sleep(4500);
            }
        }

        /// <summary>
        /// Handles at most one request per call: the first file matching *_request.xml in Adresar.
        /// For ...\DajPacienta.IdPrZS_request.xml, Sluzba becomes "DajPacienta.IdPrZS_request.xml",
        /// Response becomes ...\DajPacienta.IdPrZS_response.xml and Error becomes
        /// ...\DajPacienta.IdPrZS_error.xml. It waits for connectivity and an identified card,
        /// dispatches on the exact file name, hands any exception message to ResponseError, and
        /// deletes the request in every case.
        /// </summary>
        public static void SledujAdresar()
        {
            string[] fileEntries = Directory.GetFiles(Adresar, "*_request.xml");
            if (fileEntries.Length > 0)
            {
                try
                {
                    // Stops polling before the blocking dialogs and the service call; the finally
                    // block turns the timer back on even after a failure.
                    aTimer.Enabled = false;
                    String request = fileEntries[0];
                    Sluzba = Path.GetFileName(request);
                    Request = Path.GetFullPath(request);
                    Response = Request.Replace("_request", "_response");
                    Error = Request.Replace("_request", "_error");
                    // Output left by an earlier request with the same name is removed first.
                    // File.Delete does not throw when the file is absent.
                    File.Delete(Response);
                    File.Delete(Error);
                    DialogResult result;
                    // The check follows the connection type chosen once in Main: SSL needs general
                    // network availability, VPN needs the VPN interface. Each wait loop repeats
                    // every 4.5 s while the user presses OK. Cancel throws, which ends in the
                    // catch block below.
                    if (Properties.ConnectionType == Properties.TConnectionType.SSL)
                    {
                        while (!Procedura.NetworkIsAvailable())
                        {
                            result = MessageBox.Show("Pripojte sa na internet ...", Console.Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                            if (result == DialogResult.Cancel) throw new ArgumentException("Nie je pripojený internet (služby NZIS nie sú prístupné)!");
                            Thread.Sleep(4500);
                        }
                    }
                    else
                    {
                        while (!Procedura.CheckForVPNInterface())
                        {
                            result = MessageBox.Show("Pripojte VPN (Cisco AnyConnect) ...", Console.Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                            if (result == DialogResult.Cancel) throw new ArgumentException("VPN nie je pripojená (služby NZIS nie sú prístupné)!");
                            Thread.Sleep(4500);
                        }
                    }
                    // Every request needs some identified card before dispatch, including the
                    // requests that skip KontrolaIdZPr.
                    while (Properties.hProIdentifier == "")
                    {
                        result = MessageBox.Show("Vložte kartu zdravotníckeho pracovníka ...", Console.Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                        if (result == DialogResult.Cancel) throw new ArgumentException("Karta zdravotníckeho pracovníka nebola vložená (služby NZIS nie sú prístupné)!");
                        Thread.Sleep(4500);
                    }
                    //---------------------------------------------------------------------------------------------------------
                    // 1.1. DajPacienta
                    if (Sluzba == "DajPacienta.IdPrZS_request.xml")
                    {
                        // Each DajPacienta branch first loads the request into Presense, then
                        // checks that the inserted card belongs to the professional named in it.
                        // This branch also saves Presense to Response here.
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.IdPrZS();
                        Presense.SaveToXml(Response);
                    }
                    else if (Sluzba == "DajPacienta.ZP_PrZS_request.xml")
                    {
                        // Unlike IdPrZS, this branch and the DajPacienta branches after it do not
                        // save Presense to Response here.
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.ZP_PrZS();
                    }
                    else if (Sluzba == "DajPacienta.PredbeznySuhlas_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.DajPredbeznySuhlas();
                    }
                    else if (Sluzba == "DajPacienta.PrevezmiVymennyListok_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.PrevezmiVymennyListok();
                    }
                    else if (Sluzba == "DajPacienta.ZapisSuhlasOsoby_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.DajSuhlasOsoby();
                    }
                    else if (Sluzba == "DajPacienta.KontaktneUdaje_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.DajKontaktneUdaje();
                    }
                    else if (Sluzba == "DajPacienta.KontaktneUdaje4_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.DajKontaktneUdaje_v4();
                    }
                    else if (Sluzba == "DajPacienta.ZapisKontaktneUdaje_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.ZapisKontaktneUdaje();
                    }
                    else if (Sluzba == "DajPacienta.ZapisKontaktneUdaje4_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.ZapisKontaktneUdaje_v4();
                    }
                    else if (Sluzba == "DajPacienta.ZrusKontaktneUdaje_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.ZrusKontaktneUdaje();
                    }
                    else if (Sluzba == "DajPacienta.ZrusKontaktneUdaje4_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.ZrusKontaktneUdaje_v4();
                    }
                    else if (Sluzba == "DajPacienta.EDS_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.DajEDS();
                    }
                    else if (Sluzba == "DajPacienta.ZrusZapisEDS_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.ZrusZapisEDS();
                    }
                    else if (Sluzba == "DajPacienta.ZapisZdravotnyProblem_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.ZapisZdravotnyProblem();
                    }
                    else if (Sluzba == "DajPacienta.ZapisVarovanie_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.ZapisVarovanie();
                    }
                    else if (Sluzba == "DajPacienta.Vysetrenia_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.DajVysetrenia();
                    }
                    else if (Sluzba == "DajPacienta.Vysetrenia6_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.DajVysetrenia_v6();
                    }
                    else if (Sluzba == "DajPacienta.Vysetrenie_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.DajZaznamOVysetreni();
                    }
                    else if (Sluzba == "DajPacienta.Vysetrenie6_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.DajZaznamOVysetreni_v6();
                    }
                    else if (Sluzba == "DajPacienta.VysetreniaPreZiadatela_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.DajVysetreniaPreZiadatela();
                    }
                    else if (Sluzba == "DajPacienta.VysetreniaPreZiadatela6_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.DajVysetreniaPreZiadatela_v6();
                    }
                    else if (Sluzba == "DajPacienta.ZapisVysetrenie_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.ZapisVysetrenie();
                    }
                    else if (Sluzba == "DajPacienta.ZapisVysetrenie6_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.ZapisVysetrenie_v6();
                    }
                    else if (Sluzba == "DajPacienta.StornoVysetrenie_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.StornoVysetrenie();
                    }
                    else if (Sluzba == "DajPacienta.StornoVysetrenia6_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajPacienta Service_DajPacienta = new DajPacienta();
                        Service_DajPacienta.StornoVysetrenia_v6();
                    }

                    //---------------------------------------------------------------------------------------------------------
                    // 1.2. DajZdravotnika
                    else if (Sluzba == "DajZdravotnika.IdZPr_request.xml")
                    {
                        // This branch skips KontrolaIdZPr and saves Presense to Response here.
                        Presense.LoadFromXml(Request);
                        DajZdravotnika Service_DajZdravotnika = new DajZdravotnika();
                        Service_DajZdravotnika.IdZPr();
                        Presense.SaveToXml(Response);
                    }
                    else if (Sluzba == "DajZdravotnika.IdentifikacneUdaje_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        KontrolaIdZPr();
                        DajZdravotnika Service_DajZdravotnika = new DajZdravotnika();
                        Service_DajZdravotnika.IdentifikacneUdaje();
                    }

                    //---------------------------------------------------------------------------------------------------------
                    // 2. Ciselnik
                    else if (Sluzba == "Ciselnik.OverVerziu_request.xml")
                    {
                        // The request and any response file are deleted before the call, after the
                        // request has been loaded into Presense. OverVerziu then writes Response
                        // from the service reply, and the finally block deletes Request again
                        // without error.
                        Presense.LoadFromXml(Request);
                        File.Delete(Request);
                        File.Delete(Response);
                        Ciselnik Service_Ciselnik = new Ciselnik();
                        Service_Ciselnik.OverVerziu();
                    }

                    //---------------------------------------------------------------------------------------------------------
                    // 3. eRecept
                    else if (Sluzba == "eRecept.V4.SignPredpis_request.xml")
                    {
                        // The signing branches skip KontrolaIdZPr. The V4 and V5 names of each
                        // operation call the same PodpisV5 method.
                        Presense.LoadFromXml(Request);
                        eRecept Service_eRecept = new eRecept();
                        Service_eRecept.PodpisV5Predpis();
                    }
                    else if (Sluzba == "eRecept.V5.SignPredpis_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        eRecept Service_eRecept = new eRecept();
                        Service_eRecept.PodpisV5Predpis();
                    }
                    else if (Sluzba == "eRecept.V4.SignStorno_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        eRecept Service_eRecept = new eRecept();
                        Service_eRecept.PodpisV5Storno();

                    }
                    else if (Sluzba == "eRecept.V5.SignStorno_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        eRecept Service_eRecept = new eRecept();
                        Service_eRecept.PodpisV5Storno();

                    }
                    else if (Sluzba == "eRecept.V4.SignZneplat_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        eRecept Service_eRecept = new eRecept();
                        Service_eRecept.PodpisV5Zneplat();
                    }
                    else if (Sluzba == "eRecept.V5.SignZneplat_request.xml")
                    {
                        Presense.LoadFromXml(Request);
                        eRecept Service_eRecept = new eRecept();
                        Service_eRecept.PodpisV5Zneplat();
                    }
                    else throw new ArgumentException(String.Format("Neznáma služba {0}!", Sluzba));
                }
                catch (Exception ex)
                {
                    // The exception message is handed to ResponseError with the Error path derived
                    // above. This covers an unknown request name, a cancelled prompt and a service
                    // failure alike.
                    ResponseError ResponseError = new ResponseError(Error) { ErrorMessage = ex.Message };
                    Console.WriteLine(ex.Message);
                }
                finally
                {
                    // Deleting the request in every outcome keeps the next tick from picking up
                    // the same file.
                    File.Delete(Request);
                    aTimer.Enabled = true;
                }
            }
        }

        //---------------------------------------------------------------------------------------------------------
        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // With no SynchronizingObject set, System.Timers.Timer raises Elapsed on a thread-pool
            // thread, so SledujAdresar and its message boxes run off the Main thread.
            SledujAdresar();
        }

        //---------------------------------------------------------------------------------------------------------
        static bool Visible = false;

        /// <summary>
        /// The entry point exits at once when another instance owns the mutex. Otherwise it sets up
        /// the tray icon, the work directory and card tracking, starts polling, and runs a message
        /// loop without a form until the Koniec menu item calls Application.Exit. The connection
        /// type is decided here only once.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (!IsSingleInstance()) return;
            // Called before anything loads a request into Presense.
            Presense.SetDefault();
            Console.Title = "eHealth Service";
            // Double-clicking the tray icon toggles the console window, which starts hidden
            // because Visible is false.
            notifyIcon.DoubleClick += (s, e) =>
            {
                Visible = !Visible;
                Procedura.SetConsoleWindowVisibility(Visible);
            };
            Procedura.SetConsoleWindowVisibility(Visible);
            //----------------------------------------------------
            if (Procedura.CheckForVPNInterface())
            {
                Properties.ConnectionType = Properties.TConnectionType.VPN;
            }
            else
            {
                Properties.ConnectionType = Properties.TConnectionType.SSL;
            }
            notifyIcon.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            notifyIcon.Visible = true;
            notifyIcon.Text = Application.ProductName;
            notifyIcon.BalloonTipText = string.Format("Komunikácia s NZIS cez {0}.", Properties.ConnectionType);
            notifyIcon.BalloonTipTitle = Console.Title;
            notifyIcon.ShowBalloonTip(10);
            Thread.Sleep(3500);
            ContextMenuStrip cms = new ContextMenuStrip();
            // The about item combines the connection type with the current card state and
            // professional name, so it shows whatever OverKartu or TestujKartu stored last.
            cms.Items.Add("O programe", null, (s, e) =>
            {
                String CardMessage = String.Format("Komunikácia s NZIS cez {0}.", Properties.ConnectionType)
                    + "\r\n" + Properties.hProCardState + "\r\n" + Properties.hProZPrName;
                MessageBox.Show(CardMessage, Console.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            });
            // Application.Exit ends Application.Run below; the icon is then removed and the mutex
            // released.
            cms.Items.Add("Koniec", null, (s, e) => { Application.Exit(); });
            notifyIcon.ContextMenuStrip = cms;
            //----------------------------------------------------
            Procedura.VytvorPracovnyAdresar();
            Procedura.EraseAllRequests();
            Procedura.EraseAllErrors();
            Procedura.EraseAllResults();
            //----------------------------------------------------
            Console.WriteLine(String.Format("Komunikácia s NZIS cez {0}.", Properties.ConnectionType));
            //----------------------------------------------------
            scm.ReaderStateChanged += new SmartcardReaderStateChangeHandler(TestujKartu);
            // The reader event is subscribed before the initial scan, so a card change during the
            // scan still reaches TestujKartu.
            IdentifikujKartu();
            //----------------------------------------------------
            aTimer = new System.Timers.Timer();
            aTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            // 1600 ms between scans. Each tick handles at most one request, so n waiting files
            // need at least n ticks.
            aTimer.Interval = 1600;
            aTimer.Enabled = true;
            // Runs a message loop without a main form, which keeps the process alive and lets the
            // tray icon handle its events.
            Application.Run();
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            // ReleaseMutex is called on the Main thread, the same thread that acquired the mutex
            // in IsSingleInstance, as Mutex ownership requires.
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Dispose();
            }
        }
    }

    /// <summary>
    /// Extracts the fields OverKartu needs from the professional's certificate. Name is the
    /// subject's simple name, since the false argument selects the subject rather than the issuer.
    /// Id comes from CertificateSubjectParser applied to the subject string.
    /// </summary>
    internal class ZprCertificate : ICertificate
    {
        public ZprCertificate(X509Certificate2 zprCert)
        {
            CertificateSubjectParser zprCertParser = new CertificateSubjectParser(zprCert.Subject);
            Name = zprCert.GetNameInfo(X509NameType.SimpleName, false);
            Id = zprCertParser.Id;
        }

        public string Id { get; set; }
        public string Name { get; set; }
    }
}
