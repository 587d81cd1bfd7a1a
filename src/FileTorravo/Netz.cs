/*
 * Builds links to the product's own pages and reads switches, text values and the licensee from
 * the registry. A policy branch under the machine or user hive takes precedence over the user's
 * own setting. It also runs the update check: a manifest is fetched over HTTPS with fixed timeouts
 * and no redirects, checked for origin, size and content, and its version compared with the
 * running one. The result is stored in the user's program key. Starte runs Frage on a background
 * thread and hands back a Suche object. Faellig, Bekannt, Paketsoll, Ergebnis and GeprueftZeit
 * read what Merke has stored.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace FileTorravo
{
    /// <summary>Start- und Hilfeseite mit Sprache und Herkunft, Schalter und Vorgaben im Register, Suche nach einer neueren Version.</summary>
    internal static class Netz
    {
        const string RECHNER = "www.ixretor.example";
        public const string SEITE = "https://" + RECHNER;
        /// <summary>Wo die Versionsangabe liegt.</summary>
        public const string MANIFEST = "https://downloads.ixretor.example/file-torravo/manifest.json";

        // Schalter des Benutzers und Vorgabe des Betriebs. Die Vorgabe steht im Zweig Richtlinien: die Anwendung schreibt ihn nicht.
        // Die Vorgabe überschreibt den Schalter des Benutzers.
        public static string Schluessel = @"Software\IxreTor\File-TorraVo";
        /// <summary>
        /// Read under both the machine and the user hive; this class never writes to it.
        /// </summary>
        public static string Richtlinie = @"Software\Policies\IxreTor\File-TorraVo";
        private static readonly CultureInfo INV = CultureInfo.InvariantCulture;
        /// <summary>
        /// Counter behind Suche.Nr; each Starte raises it by one, so the first search gets 1.
        /// </summary>
        private static int suchen;
        /// <summary>
        /// Registry value names shared by Erlaubt, Waehle, Text, Ebene and Lizenznehmer.
        /// </summary>
        public const string UPDATE = "UpdatePruefung";
        public const string LINKS = "Weblinks";
        public const string SPERRPRUEFUNG = "Sperrpruefung";
        public const string SPRACHE = "Sprache";
        public const string FARBSCHEMA = "Farbschema";
        public const string LIZENZNEHMER = "Lizenznehmer";

        /// <summary>
        /// Only the code "de" selects the German path; every other code gets the English one.
        /// </summary>
        private static string Sprachpfad() { return Sprache.Code == "de" ? "/de-de/" : "/en-us/"; }
        /// <summary>
        /// The anlass string becomes the campaign value, e.g. "hilfe" for help links.
        /// </summary>
        private static string Herkunft(string anlass) { return "?utm_source=file-torravo&utm_medium=app&utm_campaign=" + anlass; }

        /// <summary>
        /// With German selected, this gives the site root, "/de-de/", then the query with campaign
        /// "fenster".
        /// </summary>
        public static string Startseite() { return SEITE + Sprachpfad() + Herkunft("fenster"); }

        public static string Produktseite(string anlass)
        {
            return SEITE + Sprachpfad() + "software/file-torravo/" + Herkunft(anlass);
        }

        /// <summary>Ziel der Hilfe: der Abschnitt zu einem Störungsbild auf der Produktseite.</summary>
        public static string Hilfe(string anker) { return Produktseite("hilfe") + "#" + anker; }

        /// <summary>Der Sprung des Ziels: "s-" plus die Zustandskennung in Kleinschrift ("SignatureInvalid" wird "s-signatureinvalid"); bei "UnknownError" und "HashMismatch" folgt der Code hexadezimal.</summary>
        public static string Anker(string status, int code)
        {
            // Only the letters a–z of the lowercased status are kept, so digits, spaces and
            // punctuation vanish.
            StringBuilder sb = new StringBuilder("s-");
            string k = (status ?? "").ToLowerInvariant();
            for (int i = 0; i < k.Length; i++)
                if (k[i] >= 'a' && k[i] <= 'z') sb.Append(k[i]);
            // This compare is case-sensitive on the original status. Code 255 gives
            // "s-hashmismatch-000000ff", and a negative code prints its 32-bit two's complement,
            // e.g. -1 gives "ffffffff".
            if (status == "UnknownError" || status == "HashMismatch")
                sb.Append('-').Append(code.ToString("x8", INV));
            return sb.ToString();
        }

        /// <summary>Nur eigene Seiten: https, Standardport, ohne Benutzerangabe, mit oder ohne «www.».</summary>
        public static bool Eigene(string adresse)
        {
            Uri uri;
            // The 300-character cap and the host list are checked before anything is opened. Any
            // other scheme, port, host or user part makes the result false.
            return !string.IsNullOrEmpty(adresse) && adresse.Length <= 300
                && Uri.TryCreate(adresse, UriKind.Absolute, out uri)
                && uri.Scheme == Uri.UriSchemeHttps
                && uri.IsDefaultPort && uri.UserInfo.Length == 0
                && (uri.Host == RECHNER || uri.Host == "ixretor.example");
        }

        /// <summary>
        /// Opens through the shell, so the default browser handles it. The returned process object
        /// is disposed at once, and any failure gives false.
        /// </summary>
        public static bool Oeffne(string adresse)
        {
            // Steht «Weblinks» auf 0, unterbleibt die Verlinkung.
            if (!Eigene(adresse) || !Erlaubt(LINKS)) return false;
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(adresse);
                psi.UseShellExecute = true;
                using (System.Diagnostics.Process.Start(psi)) { }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Accepts a DWORD or a string holding a whole number. A missing key, a missing value,
        /// another value kind or a read error all give null.
        /// </summary>
        static int? Wert(RegistryKey wurzel, string pfad, string name)
        {
            try
            {
                using (RegistryKey k = wurzel.OpenSubKey(pfad))
                {
                    if (k == null) return null;
                    object w = k.GetValue(name);
                    if (w is int) return (int)w;
                    string t = w as string;
                    int v;
                    if (t != null && int.TryParse(t, NumberStyles.Integer, INV, out v)) return v;
                    return null;
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Order: machine policy, then user policy, then the machine program key. Returning null
        /// means nothing overrides the user's switch.
        /// </summary>
        static int? Vorgabe(string name)
        {
            // Richtlinienzweig zuerst: ihn schreibt ausschließlich der Betrieb.
            int? v = Wert(Registry.LocalMachine, Richtlinie, name);
            if (v == null) v = Wert(Registry.CurrentUser, Richtlinie, name);
            if (v == null)
            {
                // Im Programmzweig des Rechners zählt nur ein Ausschalten als Vorgabe.
                v = Wert(Registry.LocalMachine, Schluessel, name);
                // A machine program key value of 1 is discarded, so the user still decides; only 0
                // is enforced.
                if (v != null && v != 0) v = null;
            }
            return v;
        }

        /// <summary>
        /// Switches default to on. A policy 0 beats a user 1, and a user value of 2 still counts as
        /// on.
        /// </summary>
        public static bool Erlaubt(string name)
        {
            int? v = Vorgabe(name);
            if (v == null) v = Wert(Registry.CurrentUser, Schluessel, name);
            return v == null || v != 0;   // nur 0 schaltet aus
        }

        /// <summary>
        /// True when a policy value or a machine-level 0 decides, so the user's own switch has no
        /// effect.
        /// </summary>
        public static bool Festgelegt(string name) { return Vorgabe(name) != null; }

        /// <summary>Schreibt den Schalter des Benutzers; eine Vorgabe des Betriebs bleibt maßgeblich.</summary>
        public static bool Waehle(string name, bool an)
        {
            // Writes DWORD 1 or 0 to the user's program key and creates it if needed. A policy, if
            // set, still wins in Erlaubt.
            try
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Schluessel))
                    k.SetValue(name, an ? 1 : 0, RegistryValueKind.DWord);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Only REG_SZ values count. A missing value makes GetValueKind throw, which also ends as
        /// empty. The value is trimmed and lowercased, and anything over 16 characters is treated
        /// as empty.
        /// </summary>
        static string TextWert(RegistryKey wurzel, string pfad, string name)
        {
            try
            {
                using (RegistryKey k = wurzel.OpenSubKey(pfad))
                {
                    if (k == null) return "";
                    if (k.GetValueKind(name) != RegistryValueKind.String) return "";
                    string t = ((k.GetValue(name) as string) ?? "").Trim().ToLowerInvariant();
                    return t.Length <= 16 ? t : "";
                }
            }
            catch { return ""; }
        }

        /// <summary>Textwert aus Richtlinie oder Benutzerzweig; «festgelegt» sagt, ob er aus der Richtlinie stammt.</summary>
        public static string Text(string name, out bool festgelegt)
        {
            // An empty policy value counts as unset. festgelegt is true only for a policy value,
            // and there is no machine program key fallback for text.
            string v = TextWert(Registry.LocalMachine, Richtlinie, name);
            if (v.Length == 0) v = TextWert(Registry.CurrentUser, Richtlinie, name);
            festgelegt = v.Length > 0;
            if (!festgelegt) v = TextWert(Registry.CurrentUser, Schluessel, name);
            return v;
        }

        /// <summary>
        /// Stored as REG_SZ in the user's program key; null is stored as an empty string.
        /// </summary>
        public static bool Waehle(string name, string wert)
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Schluessel))
                    k.SetValue(name, wert ?? "", RegistryValueKind.String);
                return true;
            }
            catch { return false; }
        }

        /// <summary>Freier Text des Betriebs; Steuer- und Trennzeichen werden zu Leerzeichen, höchstens 100 Zeichen.</summary>
        static string Fremdtext(RegistryKey wurzel, string pfad, string name)
        {
            // Unlike TextWert, this keeps the original case and allows longer text; it trims first
            // and then cuts to 100 characters.
            try
            {
                using (RegistryKey k = wurzel.OpenSubKey(pfad))
                {
                    if (k == null || k.GetValueKind(name) != RegistryValueKind.String) return "";
                    string t = (k.GetValue(name) as string) ?? "";
                    StringBuilder sb = new StringBuilder(t.Length);
                    foreach (char c in t)
                    {
                        UnicodeCategory kat = char.GetUnicodeCategory(c);
                        sb.Append(kat == UnicodeCategory.Control || kat == UnicodeCategory.Format
                            || kat == UnicodeCategory.LineSeparator || kat == UnicodeCategory.ParagraphSeparator ? ' ' : c);
                    }
                    t = sb.ToString().Trim();
                    return t.Length > 100 ? t.Substring(0, 100) : t;
                }
            }
            catch { return ""; }
        }

        /// <summary>Lizenznehmer aus der Richtlinie, sonst aus dem Programmzweig des Rechners.</summary>
        public static string Lizenznehmer()
        {
            // The user's own program key is never consulted, so only policy or the machine key can
            // name the licensee.
            string v = Fremdtext(Registry.LocalMachine, Richtlinie, LIZENZNEHMER);
            if (v.Length == 0) v = Fremdtext(Registry.CurrentUser, Richtlinie, LIZENZNEHMER);
            if (v.Length == 0) v = Fremdtext(Registry.LocalMachine, Schluessel, LIZENZNEHMER);
            return v;
        }

        /// <summary>Wer die Stelle gesetzt hat.</summary>
        public static string Ebene(string name)
        {
            // Follows the same order as Vorgabe and Erlaubt, so a machine key value is reported
            // only when it is 0. "Vorgabe" means nothing is set and the built-in default applies.
            if (Wert(Registry.LocalMachine, Richtlinie, name) != null) return "Richtlinie";
            if (Wert(Registry.CurrentUser, Richtlinie, name) != null) return "Richtlinie";
            int? maschine = Wert(Registry.LocalMachine, Schluessel, name);
            if (maschine != null && maschine == 0) return "Rechner";
            if (Wert(Registry.CurrentUser, Schluessel, name) != null) return "Benutzer";
            return "Vorgabe";
        }

        /// <summary>Tag der letzten Prüfung.</summary>
        public static DateTime Geprueft()
        {
            // A missing key, a missing value or a text not in yyyy-MM-dd form gives
            // DateTime.MinValue.
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Schluessel))
                {
                    string t = k == null ? null : k.GetValue("UpdateGeprueft") as string;
                    DateTime d;
                    return t != null && DateTime.TryParseExact(t, "yyyy-MM-dd", INV, DateTimeStyles.None, out d) ? d : DateTime.MinValue;
                }
            }
            catch { return DateTime.MinValue; }
        }

        /// <summary>Eine Suche im Hintergrund; die Oberfläche fragt Fertig, die Nummer sagt ihr, welche es war.</summary>
        public class Suche
        {
            /// <summary>
            /// Copied from the counter at start, so the caller can tell an older search from the
            /// current one.
            /// </summary>
            public int Nr;
            /// <summary>
            /// Written last by the worker thread, so Fund and Grund are meant to be read only after
            /// it turns true.
            /// </summary>
            public volatile bool Fertig;
            public Stand Fund;            // der Neue, wenn es einen gibt
            public string Grund = "";     // neuer, aktuell, umleitung, status, gross, manifest, signatur, proxy oder unerreichbar
            public Suche() { }
        }

        /// <summary>Hintergrundsuche; Ergebnis und Grund reichen in die Oberfläche.</summary>
        public static Suche Starte(Version eigene)
        {
            // Returns at once; the search runs on a background thread, which does not keep the
            // process alive at exit.
            Suche s = new Suche();
            s.Nr = ++suchen;
            new Thread(delegate()
            {
                string g = "unerreichbar";
                Stand fund = null;
                // If Frage throws, Fund stays null and Grund keeps "unerreichbar".
                try { fund = Frage(eigene, out g); }
                catch { }
                s.Fund = fund;
                s.Grund = g;
                s.Fertig = true;
            }) { IsBackground = true, Name = "Updatesuche" }.Start();
            return s;
        }

        /// <summary>Die Angabe besteht nur aus Ziffern und Punkten, ist höchstens 23 Zeichen lang und muss als Version lesbar sein.</summary>
        public static Version Fassung(string s)
        {
            // "1.2.3" passes; "v1.2" fails on the letter; "5" fails because Version.TryParse needs
            // at least major and minor.
            if (string.IsNullOrEmpty(s) || s.Length > 23) return null;
            foreach (char c in s)
                if ((c < '0' || c > '9') && c != '.') return null;
            Version v;
            if (!Version.TryParse(s, out v)) return null;
            return v;
        }

        static Version Voll(Version v)
        {
            return new Version(v.Major, v.Minor, Math.Max(0, v.Build), Math.Max(0, v.Revision));
        }

        /// <summary>
        /// An unreadable candidate is never newer.
        /// </summary>
        public static bool Neuer(string kandidat, Version eigene)
        {
            Version v = Fassung(kandidat);
            return v != null && Voll(v) > Voll(eigene);
        }

        /// <summary>
        /// Uses the local date, so the daily check follows the local calendar.
        /// </summary>
        static string Heute() { return DateTime.Now.ToString("yyyy-MM-dd", INV); }

        /// <summary>Einmal am Tag; ein verstrichener Zeitraum zählt nicht, erst der Tag wechselt.</summary>
        public static bool Faellig()
        {
            // The check is due when the key is missing or the stored date differs from today. A
            // check at 23:59 is due again one minute later. A read error gives "not due".
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Schluessel))
                    return k == null || (k.GetValue("UpdateGeprueft") as string) != Heute();
            }
            catch { return false; }
        }

        /// <summary>Die gemerkte Version, sofern sie neuer ist als die Anwendung.</summary>
        public static Stand Bekannt(Version eigene)
        {
            // Only Version is filled here; package name and checksum come from Paketsoll.
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Schluessel))
                {
                    if (k == null) return null;
                    Stand s = new Stand();
                    s.Version = (k.GetValue("UpdateVersion") as string) ?? "";
                    return Neuer(s.Version, eigene) ? s : null;
                }
            }
            catch { return null; }
        }

        /// <summary>Die gemerkte Prüfsumme, wenn der gemerkte Paketname zum Dateinamen passt und sie nur aus Hexziffern besteht; sonst leer.</summary>
        public static string Paketsoll(string dateiname)
        {
            if (string.IsNullOrEmpty(dateiname)) return "";
            // Each stored text has its own length cap, and an over-long value reads as empty.
            string m = Lies("UpdateMsi", 200), s = Lies("UpdateSha256", 128).ToLowerInvariant();
            // The package name must match the given file name, ignoring case.
            if (m.Length == 0 || s.Length == 0 || !string.Equals(m, dateiname, StringComparison.OrdinalIgnoreCase)) return "";
            // Any character outside 0–9 and a–f discards the checksum; uppercase has already been
            // lowercased.
            foreach (char c in s)
                if ((c < '0' || c > '9') && (c < 'a' || c > 'f')) return "";
            return s;
        }

        /// <summary>Merkt Stempel, Ergebnis und gegebenenfalls den Fund.</summary>
        public static void Merke(Stand s) { Merke(s, s == null ? "" : "aktuell"); }

        /// <summary>
        /// The date, time and result are always written. Version, package and checksum are replaced
        /// only when a Stand is given, so a failed check keeps the last found version.
        /// </summary>
        public static void Merke(Stand s, string grund)
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Schluessel))
                {
                    k.SetValue("UpdateGeprueft", Heute(), RegistryValueKind.String);
                    k.SetValue("UpdateGeprueftZeit", DateTime.Now.ToString("yyyy-MM-dd HH:mm", INV), RegistryValueKind.String);
                    k.SetValue("UpdateErgebnis", grund ?? "", RegistryValueKind.String);
                    if (s == null) return;
                    k.SetValue("UpdateVersion", s.Version, RegistryValueKind.String);
                    k.SetValue("UpdateMsi", s.Msi ?? "", RegistryValueKind.String);
                    k.SetValue("UpdateSha256", s.Sha256 ?? "", RegistryValueKind.String);
                    k.DeleteValue("UpdateAdresse", false);
                }
            }
            catch { }
        }

        // Liest einen gemerkten Text des Benutzers; ein zu langer gilt als leer.
        static string Lies(string name, int hoechstens)
        {
            // Any missing key, non-text value or read error gives an empty string.
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Schluessel))
                {
                    string t = k == null ? null : k.GetValue(name) as string;
                    return t == null || t.Length > hoechstens ? "" : t;
                }
            }
            catch { return ""; }
        }

        public static string Ergebnis()
        {
            // A stored result longer than 16 characters reads as empty.
            return Lies("UpdateErgebnis", 16).Trim().ToLowerInvariant();
        }

        public static DateTime GeprueftZeit()
        {
            DateTime z;
            // The stored time is exactly 16 characters in the format Merke writes; anything else
            // gives DateTime.MinValue.
            return DateTime.TryParseExact(Lies("UpdateGeprueftZeit", 16), "yyyy-MM-dd HH:mm", INV, DateTimeStyles.None, out z) ? z : DateTime.MinValue;
        }

        public static string GrundAus(WebExceptionStatus st, int http)
        {
            // Only a protocol error carries an HTTP status. Timeouts, name lookup failures and
            // similar errors map to "unerreichbar".
            if (st == WebExceptionStatus.ProtocolError)   // Statuscode aus der Antwort
            {
                if (http == 407) return "proxy";
                if (http >= 300 && http < 400) return "umleitung";
                return "status";
            }
            return "unerreichbar";
        }
        
        public static HttpWebRequest Anfrage(Version eigene)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(MANIFEST);
            req.Method = "GET";
            // The user agent carries major.minor.build; a missing build becomes 0, so version 3.1
            // sends "3.1.0".
            req.UserAgent = "File-TorraVo/" + eigene.Major.ToString(INV) + "." + eigene.Minor.ToString(INV) + "." + Math.Max(0, eigene.Build).ToString(INV);
            req.Timeout = 5000;
            req.ReadWriteTimeout = 5000;
            // Redirects are not followed, so a redirecting server is reported as "umleitung"
            // instead of being trusted.
            req.AllowAutoRedirect = false;
            req.PreAuthenticate = false;
            req.Proxy = WebRequest.GetSystemWebProxy();
            // The system proxy is used with the logged-on user's credentials; a proxy that still
            // demands login surfaces as 407, that is "proxy".
            req.Proxy.Credentials = CredentialCache.DefaultCredentials;
            return req;
        }

        /// <summary>Liest die Antwort aus und reicht den Grund dazu. Inhalt, Herkunft und Statuscode werden aus der Antwort entnommen.</summary>
        public static Stand Antwort(HttpStatusCode status, Uri herkunft, long laenge, Stream inhalt)
        {
            string grund;
            // Same check with the reason discarded.
            return Antwort(status, herkunft, laenge, inhalt, out grund);
        }

        public static Stand Antwort(HttpStatusCode status, Uri herkunft, long laenge, Stream inhalt, out string grund)
        {
            int st = (int)status;
            // This first reason is what the early returns below keep: 302 gives "umleitung", 500
            // gives "status", and a 200 from a foreign origin also ends as "status".
            grund = st >= 300 && st < 400 ? "umleitung" : "status";
            if (status != HttpStatusCode.OK || herkunft == null || inhalt == null) return null;
            // Der Inhalt muss von der Ablage des Manifests kommen.
            if (herkunft.Scheme != Uri.UriSchemeHttps || !herkunft.IsDefaultPort
                || herkunft.Host != "downloads.ixretor.example") return null;
            grund = "gross";
            // A declared length above the limit is rejected before reading. An unknown length (-1)
            // passes here and is caught by the read cap below.
            if (laenge > Manifest.HOECHSTENS_BYTES) return null;  // höchstens 64 KiB
            // Reading stops once 65537 bytes are in the buffer.
            byte[] puffer = new byte[65537];                  // mehr als das Höchstmaß annehmen, ohne die Antwort ganz zu lesen
            int k = 0, n;
            while (k < puffer.Length && (n = inhalt.Read(puffer, k, puffer.Length - k)) > 0) k += n;
            // A count above HOECHSTENS_BYTES can only mean the body was too large, even without a
            // declared length.
            if (k > Manifest.HOECHSTENS_BYTES) { grund = "gross"; return null; }  // übergroß
            string text = Encoding.UTF8.GetString(puffer, 0, k);
            // Encoding.GetString keeps a leading BOM as the character U+FEFF, which would
            // otherwise be the first character the parser sees.
            if (text.Length > 0 && text[0] == '\ufeff') text = text.Substring(1);   // Byte-Order-Mark
            string fehler;
            Manifest m = Manifest.Lies(text, out fehler);
            // An error text containing "ignatur" (either capitalisation of "Signatur") gives
            // "signatur"; any other failure gives "manifest".
            if (m == null) { grund = (fehler ?? "").IndexOf("ignatur", StringComparison.Ordinal) >= 0 ? "signatur" : "manifest"; return null; }
            grund = "aktuell";
            Stand s = new Stand();
            Version v = m.Version;
            s.Version = v.Major.ToString(INV) + "." + v.Minor.ToString(INV) + "." + v.Build.ToString(INV) + (v.Revision > 0 ? "." + v.Revision.ToString(INV) : "");
            // Only the last path segment is stored, which is the name Paketsoll later compares.
            s.Msi = Dateiname(m.Msi);
            s.Sha256 = (m.Sha256 ?? "").Trim().ToLowerInvariant();
            return s;
        }

        static string Dateiname(string adresse)
        {
            if (string.IsNullOrEmpty(adresse)) return "";
            // "a/b/paket.msi" gives "paket.msi"; a name over 200 characters gives empty.
            int i = adresse.LastIndexOf('/');
            string n = i >= 0 ? adresse.Substring(i + 1) : adresse;
            return n.Length <= 200 ? n : "";
        }

        /// <summary>Der Neue, falls verfügbar; merkt sich das Ergebnis.</summary>
        public static Stand Frage(Version eigene) { string g; return Frage(eigene, out g); }

        public static Stand Frage(Version eigene, out string grund)
        {
            Stand fund = null;
            grund = "unerreichbar";
            try
            {
                // Both the response and its stream are disposed before the result is classified.
                using (HttpWebResponse res = (HttpWebResponse)Anfrage(eigene).GetResponse())
                using (Stream str = res.GetResponseStream())
                    fund = Antwort(res.StatusCode, res.ResponseUri, res.ContentLength, str, out grund);
            }
            catch (WebException e)
            {
                // An error response is closed so its connection is released; reading its status is
                // guarded separately.
                HttpWebResponse r = e.Response as HttpWebResponse;
                int http = 0;
                try { if (r != null) http = (int)r.StatusCode; } catch { }
                grund = GrundAus(e.Status, http);
                try { if (r != null) r.Close(); } catch { }
            }
            catch { grund = "unerreichbar"; }
            // Ein Fund zählt nur als neuer, wenn er aktueller ist als die Anwendung.
            bool vorgemerkt = fund != null && Neuer(fund.Version, eigene);
            // A valid manifest that is not newer yields "aktuell". Its version is still stored,
            // and Bekannt filters it out later.
            if (fund != null) grund = vorgemerkt ? "neuer" : "aktuell";
            // Merke runs on every outcome, so even an unreachable server moves the daily stamp and
            // Faellig waits until the next day.
            Merke(fund, grund);
            // Only a strictly newer version reaches the caller.
            return vorgemerkt ? fund : null;
        }

        /// <summary>Ergebnis einer Suche: Version, Paketname und Prüfsumme.</summary>
        public class Stand
        {
            /// <summary>
            /// Dotted version text, as built in Antwort.
            /// </summary>
            public string Version = "";
            /// <summary>
            /// Package file name only, never a full address.
            /// </summary>
            public string Msi = "";
            /// <summary>
            /// Trimmed and lowercased; its hex form is checked only later, in Paketsoll.
            /// </summary>
            public string Sha256 = "";
            public Stand() { }
        }
    }
}
