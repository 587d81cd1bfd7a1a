using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace FileTorravo
{
    // Die Datei, wie sie für eine Prüfung geöffnet wurde. Sie bleibt offen, bis Prüfsummen und
    // Signatur fertig sind; mehrere Fäden lesen zugleich an ihr.
    public class Dateistand : IDisposable
    {
        // ERROR_SHARING_VIOLATION: ein anderes Programm hat die Datei zum Schreiben offen
        private const int TEILUNGSVERLETZUNG = 32;

        [StructLayout(LayoutKind.Sequential)]
        private struct BY_HANDLE_FILE_INFORMATION
        {
            public uint Attribute;
            public uint ErstelltNieder, ErstelltHoch, GelesenNieder, GelesenHoch, GeschriebenNieder, GeschriebenHoch;
            public uint Datentraeger, GroesseHoch, GroesseNieder, Verweise, IndexHoch, IndexNieder;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetFileInformationByHandle(SafeFileHandle griff, out BY_HANDLE_FILE_INFORMATION info);

        private readonly object schloss = new object();
        private FileStream datei;
        // die Ströme hinter den mit Neu ausgegebenen Griffen
        private readonly List<FileStream> weitere = new List<FileStream>();
        // Kennung, Länge und Schreibzeit beim Öffnen
        private BY_HANDLE_FILE_INFORMATION anfang;
        private bool erkannt;

        public string Pfad { get; private set; }
        public long Laenge { get; private set; }
        // niemand sonst kann schreiben, solange die Datei gehalten wird
        public bool Fest { get; private set; }
        public string Fehler { get; private set; }

        private Dateistand(string pfad)
        {
            Pfad = pfad ?? "";
            Fehler = "";
        }

        // Öffnet und hält die Datei; ein Fehlschlag steht in Fehler, geworfen wird nicht.
        public static Dateistand Oeffne(string pfad)
        {
            var d = new Dateistand(pfad);
            try
            {
                FileStream fs;
                try
                {
                    fs = Auf(d.Pfad, FileShare.Read | FileShare.Delete, FileOptions.None);
                    d.Fest = true;
                }
                catch (IOException e) when ((e.HResult & 0xFFFF) == TEILUNGSVERLETZUNG)
                {
                    // anderswo zum Schreiben offen: trotzdem lesen, aber ohne festen Stand
                    fs = Auf(d.Pfad, FileShare.ReadWrite | FileShare.Delete, FileOptions.None);
                }
                d.datei = fs;
                if (!GetFileInformationByHandle(fs.SafeFileHandle, out d.anfang))
                {
                    d.Dispose();
                    d.Fest = false;
                    d.Fehler = "Datei nicht zu öffnen";
                    return d;
                }
                d.erkannt = true;
                d.Laenge = Groesse(d.anfang);
            }
            catch (Exception e)
            {
                d.Dispose();
                d.Fest = false;
                d.Fehler = Fehlertext.Zu(e);
            }
            return d;
        }

        // Ein weiterer Griff auf dieselbe Datei mit eigener Leseposition, für den FileStream des
        // Aufrufers. sequentiell: wird von vorn bis hinten gelesen.
        public SafeFileHandle Neu(bool sequentiell)
        {
            if (Fehler.Length > 0) throw new IOException(Fehler);
            FileStream fs = Auf(Pfad, FileShare.ReadWrite | FileShare.Delete,
                sequentiell ? FileOptions.SequentialScan : FileOptions.None);
            BY_HANDLE_FILE_INFORMATION info;
            if (!GetFileInformationByHandle(fs.SafeFileHandle, out info) || !Gleich(info))
            {
                fs.Dispose();
                throw new IOException("Der Pfad führt nicht mehr zur geöffneten Datei");
            }
            lock (schloss)
            {
                if (datei == null)
                {
                    fs.Dispose();
                    throw new ObjectDisposedException(GetType().Name);
                }
                // Der Strom bleibt hier bis Dispose: sein Finalizer schlösse sonst den Griff, den
                // der Aufrufer noch liest. Unter Mono schließt erst er den Griff (ein FileStream
                // über einem fremden SafeFileHandle tut es dort nicht), unter .NET schon der des
                // Aufrufers.
                weitere.Add(fs);
            }
            return fs.SafeFileHandle;
        }

        // Führt der Pfad noch zur gehaltenen Datei (dieselbe Datei, nicht nur derselbe Name)?
        public bool Derselbe(string pfad)
        {
            BY_HANDLE_FILE_INFORMATION info;
            return AmPfad(pfad, out info) && Gleich(info);
        }

        // Für einen Stand ohne Fest: hat sich die Datei seit dem Öffnen geändert oder ist sie unter
        // ihrem Pfad verschwunden, und wie lang ist sie jetzt?
        public bool Veraendert(out bool geloescht, out long laenge)
        {
            BY_HANDLE_FILE_INFORMATION dort, jetzt = default(BY_HANDLE_FILE_INFORMATION);
            bool amPfad = AmPfad(Pfad, out dort) && Gleich(dort);
            geloescht = !amPfad;
            bool bekannt;
            lock (schloss)
            {
                bekannt = datei != null && GetFileInformationByHandle(datei.SafeFileHandle, out jetzt);
            }
            // nicht mehr gehalten: dann nur noch über den Pfad
            if (!bekannt && amPfad) { jetzt = dort; bekannt = true; }
            laenge = bekannt ? Groesse(jetzt) : Laenge;
            return geloescht || !bekannt || Groesse(jetzt) != Laenge
                || jetzt.GeschriebenHoch != anfang.GeschriebenHoch || jetzt.GeschriebenNieder != anfang.GeschriebenNieder;
        }

        public void Dispose()
        {
            lock (schloss)
            {
                if (datei != null) datei.Dispose();
                datei = null;
                foreach (FileStream fs in weitere) fs.Dispose();
                weitere.Clear();
            }
        }

        private static FileStream Auf(string pfad, FileShare teilen, FileOptions art)
        {
            return new FileStream(pfad, FileMode.Open, FileAccess.Read, teilen, 4096, art);
        }

        private static bool AmPfad(string pfad, out BY_HANDLE_FILE_INFORMATION info)
        {
            info = default(BY_HANDLE_FILE_INFORMATION);
            try
            {
                using (FileStream fs = Auf(pfad, FileShare.ReadWrite | FileShare.Delete, FileOptions.None))
                    return GetFileInformationByHandle(fs.SafeFileHandle, out info);
            }
            catch { return false; }
        }

        // gleiche Dateikennung: Datenträgernummer und Dateiindex
        private bool Gleich(BY_HANDLE_FILE_INFORMATION b)
        {
            return erkannt && b.Datentraeger == anfang.Datentraeger
                && b.IndexHoch == anfang.IndexHoch && b.IndexNieder == anfang.IndexNieder;
        }

        private static long Groesse(BY_HANDLE_FILE_INFORMATION b)
        {
            return ((long)b.GroesseHoch << 32) | b.GroesseNieder;
        }
    }
}
