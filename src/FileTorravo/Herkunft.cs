/*
 * Reads the origin marking that Windows stores in a file's Zone.Identifier alternate data stream
 * and turns it into a zone number plus a host and a shortened address. LiesStrom opens the stream
 * through CreateFile and reads at most 4096 bytes, Lies parses them as key=value lines, and Quelle
 * reduces HostUrl to scheme, host and path. Failures never throw: the result keeps whatever was
 * parsed so far, or stays empty.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace FileTorravo {
    // die Herkunftskennzeichnung einer Datei liegt im alternativen Datenstrom "Zone.Identifier".
    //   ZoneId=  Internetzone (0 bis 4)
    //   HostUrl= Adresse, von der die Datei kam
    public sealed class Herkunft {

        public const int HOECHSTENS = 4096;

        public const int KEINE = -1;
        /// <summary>
        /// KEINE means no ZoneId line was found; UNBEKANNT means one was found but its value was
        /// not an integer from 0 to 4.
        /// </summary>
        public const int UNBEKANNT = -2;

        public static readonly string[] ZONEN = {
            "Dieser Computer", "Lokales Intranet", "Vertrauenswürdige Sites",
            "Internet", "Eingeschränkte Sites"
        };

        public static string Wort(int zone) {
            if (zone >= 0 && zone < ZONEN.Length) return ZONEN[zone];
            // Indexes ZONEN, so 3 gives "Internet"; -2 gives "unbekannt", and every other value,
            // including -1 or 7, gives "nicht gekennzeichnet".
            return zone == UNBEKANNT ? "unbekannt" : "nicht gekennzeichnet";
        }

        public int Zone = KEINE;
        public string Host = "";
        public string Tipp = "";

        public bool Gekennzeichnet { get { return Zone != KEINE; } }

        public static Herkunft Lies(byte[] inhalt) {
            var h = new Herkunft();
            if (inhalt == null || inhalt.Length == 0) return h;
            try {
                int bis = Math.Min(inhalt.Length, HOECHSTENS);
                int von = 0;
                // A leading UTF-8 byte order mark is skipped, and invalid bytes are decoded to
                // replacement characters instead of throwing.
                if (bis >= 3 && inhalt[0] == 0xEF && inhalt[1] == 0xBB && inhalt[2] == 0xBF) von = 3;
                string text = new UTF8Encoding(false, false).GetString(inhalt, von, bis - von);
                // mit Nullzeichen ist es kein Text
                if (text.IndexOf('\0') >= 0) return h;
                string url = null;
                bool zonegesehen = false;
                foreach (string zeile in text.Split('\n')) {
                    // Trim also removes the carriage return of CRLF lines; lines with no '=' or
                    // with '=' as the first character are skipped.
                    string t = zeile.Trim();
                    int g = t.IndexOf('=');
                    if (g <= 0) continue;
                    string schluessel = t.Substring(0, g).Trim();
                    string wert = t.Substring(g + 1).Trim();
                    // Only the first ZoneId counts: "ZoneId=3" sets 3, "ZoneId=9" or "ZoneId=x"
                    // sets UNBEKANNT, and later ZoneId lines are ignored.
                    if (!zonegesehen && string.Equals(schluessel, "ZoneId", StringComparison.OrdinalIgnoreCase)) {
                        zonegesehen = true;
                        int z;
                        h.Zone = int.TryParse(wert, System.Globalization.NumberStyles.Integer,
                            System.Globalization.CultureInfo.InvariantCulture, out z) && z >= 0 && z <= 4 ? z : UNBEKANNT;
                    } else if (url == null && string.Equals(schluessel, "HostUrl", StringComparison.OrdinalIgnoreCase)) {
                        url = wert;
                    }
                }
                // HostUrl is used only together with a ZoneId line and only when it is 1 to 2048
                // characters long.
                if (zonegesehen && url != null && url.Length > 0 && url.Length <= 2048) Quelle(h, url);
            } catch {
            }
            return h;
        }

        // uebernimmt Rechner und Pfad der Adresse als Host und Tipp
        private static void Quelle(Herkunft h, string url) {
            Uri u;
            if (!Uri.TryCreate(url, UriKind.Absolute, out u)) return;
            string art = u.Scheme;
            // Other schemes leave Host and Tipp empty.
            if (art != "http" && art != "https" && art != "ftp" && art != "file") return;
            string rechner = "", pfad = "";
            try { rechner = u.IdnHost ?? ""; } catch { }
            try { pfad = u.AbsolutePath ?? ""; } catch { }
            h.Host = rechner;
            // User info, query and fragment are dropped; a result over 200 characters is cut to
            // 199 plus an ellipsis, exactly 200.
            string tipp = art + "://" + rechner + pfad;
            if (tipp.Length > 200) tipp = tipp.Substring(0, 199) + "…";
            h.Tipp = tipp;
        }

        // liest den Datenstrom Zone.Identifier; fehlt er, bleibt die Herkunft leer
        public static Herkunft LiesStrom(string pfad) {
            try {
                if (string.IsNullOrEmpty(pfad)) return new Herkunft();
                // Opening with OPEN_EXISTING never creates the stream, so a missing stream gives
                // an invalid handle and thus an empty result.
                using (SafeFileHandle griff = CreateFile(pfad + ":Zone.Identifier",
                        GENERIC_READ, ALLES, System.IntPtr.Zero, OPEN_EXISTING, 0, System.IntPtr.Zero)) {
                    if (griff.IsInvalid) return new Herkunft();
                    using (var datei = new FileStream(griff, FileAccess.Read)) {
                        var puffer = new byte[HOECHSTENS];
                        int voll = 0, gelesen;
                        // Read may return fewer bytes than requested, so the loop continues until
                        // 4096 bytes or the end of the stream; the buffer is then shrunk to the
                        // bytes actually read.
                        while (voll < puffer.Length && (gelesen = datei.Read(puffer, voll, puffer.Length - voll)) > 0) {
                            voll += gelesen;
                        }
                        if (voll < puffer.Length) Array.Resize(ref puffer, voll);
                        return Lies(puffer);
                    }
                }
            } catch {
                return new Herkunft();
            }
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern SafeFileHandle CreateFile(string name, uint zugriff, uint freigabe,
            System.IntPtr sicherheit, uint anlegen, uint flags, System.IntPtr vorlage);
        private const uint GENERIC_READ = 0x80000000;
        /// <summary>
        /// Combines read, write and delete sharing, so the stream still opens while others use the
        /// file.
        /// </summary>
        private const uint ALLES = 0x7;
        private const uint OPEN_EXISTING = 3;
    }
}
