using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// Fenster und Register sind prozessweit: die Tests laufen nacheinander.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileTorravo.Tests
{
    /// <summary>Gemeinsames Prüfmaterial: Ordner, signierte Dateien (material.sh), Programmläufe mit eigenem HOME.</summary>
    internal static class Material
    {
        private static string ordner;
        public static readonly string Programm = typeof(Fenster).Assembly.Location;
        /// <summary>Der Port, unter dem die Blätter mit Sperrlistenpunkt ihre Sperrliste erwarten (Sperrlistendienst).</summary>
        public static int Port;

        /// <summary>Der Ordner mit dem Material; beim ersten Aufruf erzeugt, die Test-Wurzel gilt danach als vertraut.</summary>
        public static string Ordner
        {
            get
            {
                if (ordner != null) return ordner;
                string o = Path.Combine(Path.GetTempPath(), "torravo-test-" + Process.GetCurrentProcess().Id);
                string skript = Path.Combine(Path.GetDirectoryName(Programm), "material.sh");
                var frei = new TcpListener(IPAddress.Loopback, 0);
                frei.Start();
                Port = ((IPEndPoint)frei.LocalEndpoint).Port;
                frei.Stop();
                Lauf("sh", new[] { skript, o, Programm, Port.ToString() }, null, out string aus);
                Assert.True(File.Exists(Path.Combine(o, "doppelt.exe")), "material.sh: " + aus);
                Environment.SetEnvironmentVariable("FILETORRAVO_CA_DATEI", Path.Combine(o, "root.pem"));
                return ordner = o;
            }
        }

        public static string Datei(string name) { return Path.Combine(Ordner, name); }

        /// <summary>Ein neuer, noch nicht vorhandener Pfad im Materialordner.</summary>
        public static string Neu(string endung) { return Path.Combine(Ordner, Guid.NewGuid().ToString("N") + endung); }

        /// <summary>Startet das Programm unter Mono mit eigenem HOME (eigenes Register) und wartet.</summary>
        public static int Starte(out string ausgabe, params string[] args)
        {
            // Geschlossene Fenster früherer Tests verlassen erst so den Bildschirm (Bildschuss liest ihn).
            Application.DoEvents();
            string heim = Path.Combine(Ordner, "heim-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(heim);
            string[] alle = new string[args.Length + 1];
            alle[0] = Programm;
            Array.Copy(args, 0, alle, 1, args.Length);
            return Lauf("mono", alle, heim, out ausgabe);
        }

        private static int Lauf(string befehl, string[] args, string heim, out string ausgabe)
        {
            var psi = new ProcessStartInfo(befehl) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string a in args) psi.Arguments += "\"" + a.Replace("\"", "\\\"") + "\" ";
            if (heim != null) psi.EnvironmentVariables["HOME"] = heim;
            if (ordner != null) psi.EnvironmentVariables["FILETORRAVO_CA_DATEI"] = Path.Combine(ordner, "root.pem");
            using (Process p = Process.Start(psi))
            {
                var fehler = p.StandardError.ReadToEndAsync();
                ausgabe = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(180000), befehl + " hängt");
                ausgabe += fehler.Result;
                return p.ExitCode;
            }
        }

        /// <summary>Lässt die Oberfläche laufen, bis die Bedingung gilt; false nach Ablauf der Frist.</summary>
        public static bool Warte(Func<bool> bis, int sekunden = 30)
        {
            DateTime ende = DateTime.Now.AddSeconds(sekunden);
            while (DateTime.Now < ende)
            {
                Application.DoEvents();
                if (bis()) return true;
                Thread.Sleep(20);
            }
            return bis();
        }
    }

    /// <summary>Stellt den Materialordner unter http://127.0.0.1:Port/ bereit (die Sperrliste root.crl)
    /// und gibt der Sperrprüfung, auch in gestarteten Programmen, einen eigenen, leeren Zwischenspeicher.</summary>
    internal sealed class Sperrlistendienst : IDisposable
    {
        private readonly HttpListener dienst = new HttpListener();
        private readonly string alt = Environment.GetEnvironmentVariable("XDG_CACHE_HOME");

        public Sperrlistendienst()
        {
            string ordner = Material.Ordner;
            Environment.SetEnvironmentVariable("XDG_CACHE_HOME", Material.Neu(""));
            dienst.Prefixes.Add("http://127.0.0.1:" + Material.Port + "/");
            dienst.Start();
            new Thread(delegate ()
            {
                while (dienst.IsListening)
                {
                    HttpListenerContext k;
                    try { k = dienst.GetContext(); } catch { return; }
                    string datei = Path.Combine(ordner, Path.GetFileName(k.Request.Url.AbsolutePath));
                    if (File.Exists(datei)) { byte[] b = File.ReadAllBytes(datei); k.Response.OutputStream.Write(b, 0, b.Length); }
                    else k.Response.StatusCode = 404;
                    k.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            dienst.Close();
            Environment.SetEnvironmentVariable("XDG_CACHE_HOME", alt);
        }
    }

    /// <summary>Lenkt Netz auf eigene Registerzweige (nie die echten Einstellungen) und räumt sie danach weg.</summary>
    internal sealed class Testregister : IDisposable
    {
        private readonly string alt1 = Netz.Schluessel, alt2 = Netz.Richtlinie;
        public readonly string Wurzel = @"Software\TorravoTest\" + Guid.NewGuid().ToString("N");

        public Testregister()
        {
            Netz.Schluessel = Wurzel + @"\Programm";
            Netz.Richtlinie = Wurzel + @"\Richtlinie";
        }

        public void Setze(RegistryKey wurzel, string zweig, string name, object wert)
        {
            using (RegistryKey k = wurzel.CreateSubKey(zweig)) k.SetValue(name, wert);
        }

        public void Dispose()
        {
            Netz.Schluessel = alt1; Netz.Richtlinie = alt2;
            foreach (RegistryKey w in new[] { Registry.CurrentUser, Registry.LocalMachine })
                try { w.DeleteSubKeyTree(Wurzel, false); } catch { }
        }
    }
}
