/*
 * Entry point. It parses the arguments and exits with 2 for an invalid -zustand combination.
 * Windowless runs set the language and return whatever Pruefelauf.Lauf reports, or 2 if it throws.
 * Otherwise it installs error handlers and runs the window, returning 0 on normal close and 1 if
 * the window fails. Melde routes every error: in check mode it writes the report and exits,
 * non-final errors go to the open window, and anything else goes to a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace FileTorravo
{
    internal static class Programm
    {
        /// <summary>
        /// This class-load time is only a fallback; Main replaces it with the process start time,
        /// and Sek measures from it.
        /// </summary>
        public static DateTime Start = DateTime.Now;
        private static Aufruf aufruf = new Aufruf();
        private static Fenster fenster;

        public static double Sek() { return (DateTime.Now - Start).TotalSeconds; }

        [STAThread]
        private static int Main(string[] args)
        {
            try { using (Process p = Process.GetCurrentProcess()) Start = p.StartTime; } catch { }   // Startzeit des Prozesses; scheitert der Zugriff, bleibt die Vorgabe
            aufruf = Aufruf.Lies(args);
            if (!aufruf.ZustandGueltig()) return 2;
            // Lauf ohne Fenster
            if (aufruf.OhneFenster)
            {
                // The language from the registry and the -sprache option are both handed over. A
                // failure here is ignored so the run still goes ahead.
                try { bool r; Sprache.Setze(Netz.Text("Sprache", out r), aufruf.Sprache); } catch { }
                try { return Pruefelauf.Lauf(aufruf); } catch { return 2; }
            }
            // Catches exceptions on other threads; these count as final, so they are not shown in
            // the window.
            AppDomain.CurrentDomain.UnhandledException += (q, e) => Melde(e.ExceptionObject as Exception, true);
            // This has to be called before any window exists. With it, errors in the UI thread go
            // to ThreadException instead of ending the process.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (q, e) => Melde(e.Exception, false);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try { fenster = new Fenster(aufruf); Application.Run(fenster); }
            catch (Exception e) { Melde(e, true); return 1; }
            return 0;
        }

        private static void Melde(Exception e, bool endgueltig)
        {
            // The dialog text is type name plus message; only the report gets the full ToString
            // with stack.
            string t = e == null ? Sprache.T("Unbekannter Fehler") : e.GetType().Name + ": " + e.Message;
            if (aufruf.Pruefmodus)
            {
                try { if (aufruf.Bericht.Length > 0) Ausgabe.Schreibe(aufruf.Bericht, "Fehler: " + (e == null ? t : e.ToString()) + "\r\n"); } catch { }
                // Exits with 1 directly, so a check run never waits on a dialog, whichever thread
                // raised the error.
                Environment.Exit(1);
            }
            // The window's own display is used only for non-final errors while its handle is
            // alive; if that fails, the message box follows.
            if (!endgueltig && fenster != null && !fenster.IsDisposed && fenster.IsHandleCreated)
            {
                try { fenster.MeldeFehler(t); return; }   // Fehler im Oberflächenablauf zeigt das Fenster selbst an
                catch { }
            }
            try { MessageBox.Show(t, "File-TorraVo", MessageBoxButtons.OK, MessageBoxIcon.Error); } catch { }
        }
    }
}
