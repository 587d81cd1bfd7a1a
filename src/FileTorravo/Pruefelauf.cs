/*
 * Runs a non-interactive check of one file and turns the outcome into exit code 0, 1 or 2,
 * optionally writing a JSON report. Lauf starts Arbeite on a background thread that fills a shared
 * Stand, waits at most a.Zeit seconds, then hands that Stand to Urteil for the code and reasons
 * and to Json for the report. Inside Arbeite the hash run and the signature block reader each get
 * their own thread, while the trust check runs on the worker itself. On the normal path all three
 * finish before the opened file is disposed. A diagnose request skips all of this and only writes
 * support information.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace FileTorravo
{
    // Der headless Prüflauf.
    internal static class Pruefelauf
    {
        // Vorgabe, wenn der Aufrufer keinen Schalter mitgibt.
        public const int ZEIT_VORGABE = 120;

        /// <summary>
        /// Fixed culture so report timestamps do not depend on the machine's regional settings.
        /// </summary>
        private static readonly CultureInfo INV = CultureInfo.InvariantCulture;

        /// <summary>
        /// Shared result of one run: Arbeite writes it from the worker thread, Urteil and Json read
        /// it. Pfad and Fehler start empty rather than null, so readers test Length; the reference
        /// members stay null until their step sets them.
        /// </summary>
        public sealed class Stand
        {
            public Dateistand Datei;
            public string[] Hashes;
            public string[] Hinweise;
            public string[] Version;
            public Signatur Sig;
            public Signatur KatSig;
            public Vertrauen Vt;
            public Herkunft Herkunft;
            public string Pfad = "";
            public string Fehler = "";
        }

        public static int Lauf(Aufruf a)
        {
            // A diagnose request bypasses the file check completely, so its code is only ever 0 or
            // 2.
            if (a.Diagnose.Length > 0) return Diagnose(a);

            var stand = new Stand();
            // Every exception from Arbeite ends up in stand.Fehler, so a crash becomes code 2 with
            // reason "datei" instead of an unhandled exception on a worker thread.
            var th = new Thread(() =>
            {
                try { Arbeite(a, stand); }
                catch (Exception x) { stand.Fehler = Fehlertext.Zu(x); }
            });
            // As a background thread, a worker still running after a timeout does not keep the
            // process alive. It is not stopped, though, and may keep writing into stand.
            th.IsBackground = true;
            th.Name = "Pruefelauf";
            th.Start();

            // Math.Max clamps a negative Zeit to zero. With zero, Join returns at once and the run
            // counts as a timeout unless the worker has already ended.
            bool zeit = !th.Join(TimeSpan.FromSeconds(Math.Max(0, a.Zeit)));
            List<string> gruende;
            int code = Urteil(a, stand, zeit, out gruende);

            if (a.Json.Length > 0)
            {
                // Json is built inside the try, so a serializer failure is handled like a write
                // failure. Either one forces code 2, and "ausgabe" is added only when the verdict
                // was not already 2.
                try { Ausgabe.Schreibe(a.Json, Json(a, stand, code, gruende, zeit)); }
                catch { if (code != 2) gruende.Add("ausgabe"); code = 2; }
            }
            return code;
        }

        // Die Diagnose schreibt "Supportinfo.Text", dazu das Vertrauen in die
        // eigene Programmdatei.
        private static int Diagnose(Aufruf a)
        {
            string vt = "";
            try
            {
                Vertrauen v = Pruefer.Pruefe(Application.ExecutablePath, Fenster.KATALOG_GRENZE);
                // The error text wins. Otherwise the status is used, with " · " and the signer
                // appended only for "Valid" with a non-empty signer, e.g. "Valid · X".
                vt = v.Fehler.Length > 0 ? v.Fehler : v.Status + (v.Status == "Valid" && v.Signierer.Length > 0 ? " · " + v.Signierer : "");
            }
            catch (Exception x) { vt = Fehlertext.Zu(x); }
            // A failing trust check does not change the code; only a failed write returns 2.
            try { Ausgabe.Schreibe(a.Diagnose, Supportinfo.Text(Supportinfo.Sammle(vt))); return 0; }
            catch { return 2; }
        }

        // Hashes und Signaturblock laufen nebenher, die Kette wird gegen Windows
        // geprüft, und im Katalogfall wird die .cat noch einmal gelesen.
        private static void Arbeite(Aufruf a, Stand s)
        {
            // An empty result from Aufloesen means no file was named.
            string linie = a.Aufloesen();
            if (linie.Length == 0) { s.Fehler = "Keine Datei angegeben."; return; }
            string voll = linie;
            // If the path cannot be made absolute, the raw text is kept for the report.
            try { voll = Path.GetFullPath(linie); } catch { }
            s.Pfad = voll;
            // s.Pfad keeps the full path for the report, while zugriff is the form handed to the
            // existence checks, the opening call and the readers below.
            string zugriff = Pfade.Zugriff(voll);

            // Checked before File.Exists, which is false for folders and would otherwise report
            // "not found".
            if (Directory.Exists(zugriff)) { s.Fehler = "Das ist ein Ordner, keine Datei."; return; }
            if (!File.Exists(zugriff)) { s.Fehler = "Datei nicht gefunden."; return; }

            // Opened before the try so the finally below disposes it on every later exit,
            // including the early returns.
            s.Datei = Dateistand.Oeffne(zugriff);
            try
            {
                if (s.Datei.Fehler.Length > 0) { s.Fehler = s.Datei.Fehler; return; }
                try
                {
                    // The version is kept only when Derselbe accepts the opened file's own path
                    // again. An exception from either call is ignored.
                    s.Version = Fenster.LiesVersion(s.Datei.Pfad);
                    if (!s.Datei.Derselbe(s.Datei.Pfad)) s.Version = null;
                }
                catch { }
                s.Herkunft = Herkunft.LiesStrom(s.Datei.Pfad);

                // Started first so hashing overlaps the signature block read and the trust check.
                var hashes = new HashLauf(zugriff, Fenster.VERFAHREN, s.Datei);
                hashes.Start();
                // On failure s.Sig becomes an empty Signatur carrying the error text, so after the
                // join it is not null.
                var sig = new Thread(delegate ()
                {
                    try { s.Sig = SigLeser.Lies(zugriff, s.Datei); }
                    catch (Exception x) { s.Sig = new Signatur(); s.Sig.Fehler = Fehlertext.Zu(x); }
                });
                sig.IsBackground = true;
                sig.Name = "Signaturblock";
                sig.Start();
                // Runs on this thread in parallel with the hash run and the signature thread.
                Vertrauen vt = Pruefer.Pruefe(zugriff, Fenster.KATALOG_GRENZE, s.Datei);
                // For a catalog result the catalog file's own signature is read too. If that
                // fails, KatSig stays null and SignaturJson falls back to s.Sig.
                if (vt.Art == "Katalog" && vt.Katalog.Length > 0)
                {
                    try { s.KatSig = SigLeser.Lies(vt.Katalog); } catch { }
                }
                s.Vt = vt;
                // The signature thread is joined, then Zustand is polled every 20 ms until it
                // reaches 2 or more. This wait has no limit of its own; only Lauf's timeout bounds
                // it.
                sig.Join();
                while (hashes.Zustand < 2) Thread.Sleep(20);
                s.Hinweise = hashes.Hinweis;
                // State 2 means the hashes are done, and any higher state counts as failure.
                // Hinweise are copied in either case.
                if (hashes.Zustand == 2) s.Hashes = hashes.Ergebnis;
                else s.Fehler = hashes.Fehler.Length > 0 ? hashes.Fehler : "nicht berechnet";
            }
            finally { s.Datei.Dispose(); }
        }

        // Urteil und Codes:
        //   0 geprüft und in Ordnung, 1 Gegenbeweis gefunden, 2 nicht in der
        //   Lage, diese Datei zu prüfen.
        public static int Urteil(Aufruf a, Stand s, bool zeit, out List<string> gruende)
        {
            // The order of checks matters. A timeout, a file error, a malformed or uncomputed Soll
            // and a missing trust result all end at once with 2. Mismatches only set 1 and let
            // later checks add more reasons, so gruende may hold "soll" and "datei" together with
            // code 2.
            gruende = new List<string>();
            if (zeit)
            {
                gruende.Add("zeit");
                return 2;
            }
            if (s.Fehler.Length > 0)
            {
                gruende.Add("datei");
                return 2;
            }

            int code = 0;

            if (a.Soll.Length > 0)
            {
                // The normalized Soll's length picks the algorithm. Its position in
                // Fenster.LAENGEN is used directly as an index into s.Hashes, so both must list
                // algorithms in the same order.
                string hex = Hex(a.Soll);
                int idx = hex == null ? -1 : Array.IndexOf(Fenster.LAENGEN, hex.Length);
                if (idx < 0)
                {
                    gruende.Add("soll-form");
                    return 2;
                }
                // Null when hashing failed or produced fewer entries than that index.
                string ist = s.Hashes != null && idx < s.Hashes.Length ? s.Hashes[idx] : null;
                if (ist == null)
                {
                    gruende.Add("soll-nicht-berechnet");
                    return 2;
                }
                // A wrong hash is evidence against the file (1), not inability to check it (2).
                if (!string.Equals(ist, hex, StringComparison.OrdinalIgnoreCase))
                {
                    gruende.Add("soll");
                    code = 1;
                }
            }

            var vt = s.Vt;
            // Reached even after a Soll mismatch; a missing or failed trust check still raises the
            // code to 2.
            if (vt == null) { gruende.Add("datei"); return 2; }
            if (vt.Fehler.Length > 0) { gruende.Add("datei"); return 2; }

            // Only the status text "Valid" counts as a good signature.
            bool ok = vt.Status == "Valid";
            // Revocation is consulted only for a valid signature. "gesperrt" also clears ok, so
            // any signer or fingerprint requirement below fails as well; "inzwischen" sets 1 but
            // keeps ok.
            string sperrfall = ok ? Fenster.Sperrfall(vt.Sperrlage, vt.SperrlageHeute) : "";
            if (ok && sperrfall == "gesperrt")
            {
                gruende.Add("widerruf");
                code = 1;
                ok = false;
            }
            else if (ok && sperrfall == "inzwischen")
            {
                gruende.Add("inzwischen");
                code = 1;
            }
            else if (!ok && Vorhanden(s))
            {
                gruende.Add("signatur");
                code = 1;
            }

            if (a.Signierer.Length > 0)
            {
                // The expected signer is trimmed and compared case-insensitively, and the check
                // always fails without a valid signature.
                if (!ok || !string.Equals(vt.Signierer, a.Signierer.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    gruende.Add("signierer");
                    code = 1;
                }
            }
            if (a.Fingerabdruck.Length > 0)
            {
                // Unlike a malformed Soll, which gives 2, a fingerprint that is not hex becomes
                // null and counts as a mismatch (1).
                string fp = Hex(a.Fingerabdruck);
                if (!ok || fp == null || !string.Equals(vt.Fingerabdruck, fp, StringComparison.OrdinalIgnoreCase))
                {
                    gruende.Add("fingerabdruck");
                    code = 1;
                }
            }

            return code;
        }

        /// <summary>
        /// A catalog result counts as present on its own; otherwise only an embedded signature in
        /// the signature block does.
        /// </summary>
        private static bool Vorhanden(Stand s)
        {
            if (s.Vt != null && s.Vt.Art == "Katalog") return true;
            return s.Sig != null && s.Sig.Eingebettet;
        }

        // null, wenn mehr als Hex da steht (Leerzeichen, Bindestrich, Doppelpunkt
        // sind Schreibweise; alles andere ist ein anderes Feld).
        private static string Hex(string s)
        {
            // Example: " AB:cd-EF 01" gives "abcdef01". "0x12" gives null because of the x, and so
            // does a string made only of separators. A tab inside the text also gives null, since
            // only space, colon and dash are skipped.
            if (s == null) return null;
            var sb = new StringBuilder();
            foreach (char c in s.Trim())
            {
                if (c == ' ' || c == ':' || c == '-') continue;
                if ((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F')) sb.Append(char.ToLowerInvariant(c));
                else return null;
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }

        private static string Zeitpunkt(DateTime t)
        {
            // MinValue means "unset" and becomes JSON null. The K specifier writes the offset for
            // local times, "Z" for UTC and nothing for unspecified kinds.
            return t == DateTime.MinValue ? null : t.ToString("yyyy-MM-dd'T'HH:mm:ssK", INV);
        }

        private static string Dateiname(string pfad)
        {
            if (string.IsNullOrEmpty(pfad)) return "";
            // Both separators count, e.g. "C:\x/y.exe" gives "y.exe"; without any separator the
            // whole string is returned.
            int i = Math.Max(pfad.LastIndexOf('\\'), pfad.LastIndexOf('/'));
            return i < 0 ? pfad : pfad.Substring(i + 1);
        }

        /// <summary>
        /// Both map empty strings to null, so the report shows null instead of "".
        /// </summary>
        private static string Klein(string hex) { return string.IsNullOrEmpty(hex) ? null : hex.ToLowerInvariant(); }
        private static string Leer(string s) { return string.IsNullOrEmpty(s) ? null : s; }

        public static string Json(Aufruf a, Stand s, int code, List<string> gruende, bool zeit)
        {
            // Nested dictionaries become nested JSON objects, and null values are written as null.
            var o = new Dictionary<string, object>();
            o["schema"] = 1;
            o["werkzeug"] = "File-TorraVo";
            o["fassung"] = typeof(Fenster).Assembly.GetName().Version.ToString(4);
            o["zeit"] = Zeitpunkt(DateTime.Now);
            o["konto"] = Supportinfo.Kontoart();
            // A timeout wins over a file error, even if the still-running worker has set Fehler by
            // now.
            o["ergebnis"] = zeit ? "zeit" : (s.Fehler.Length > 0 ? "fehler" : "geprueft");

            var dat = new Dictionary<string, object>();
            dat["name"] = Fenster.Sichtbar(Dateiname(s.Pfad));
            // The size is reported only when the run had no error.
            dat["groesse"] = s.Datei != null && s.Fehler.Length == 0 ? (object) s.Datei.Laenge : null;
            string[] reihe = { "md5", "sha1", "sha256", "sha384", "sha512" };
            // This field order must match the order of s.Hashes; missing or empty entries become
            // null.
            for (int i = 0; i < reihe.Length; i++) dat[reihe[i]] = s.Hashes != null && i < s.Hashes.Length ? Klein(s.Hashes[i]) : null;
            o["datei"] = dat;

            var ver = new Dictionary<string, object>();
            // Version array positions: 0 is the file version, 2 the product version, 1 the product
            // name.
            ver["datei"] = s.Version != null ? Leer(Fenster.Sichtbar(s.Version[0])) : null;
            ver["produkt"] = s.Version != null ? Leer(Fenster.Sichtbar(s.Version[2])) : null;
            ver["produktname"] = s.Version != null ? Leer(Fenster.Sichtbar(s.Version[1])) : null;
            o["version"] = ver;

            o["signatur"] = SignaturJson(s);

            var her = new Dictionary<string, object>();
            her["zone"] = s.Herkunft != null && s.Herkunft.Gekennzeichnet ? (object) s.Herkunft.Zone : null;
            her["host"] = s.Herkunft != null ? Leer(s.Herkunft.Host) : null;
            o["herkunft"] = her;

            var vgl = new Dictionary<string, object>();
            vgl["soll"] = Leer(Hex(a.Soll));
            vgl["soll_quelle"] = a.Soll.Length > 0 ? "aufruf" : "keine";
            // "abweichung" is tested first, so a mismatch stays visible even when a later check
            // raised the code to 2. Any other case with code 2 gives null. "stimmt" remains for
            // codes 0 and 1, e.g. a matching Soll with a wrong signer gives code 1 and "stimmt".
            vgl["ergebnis"] = a.Soll.Length == 0 ? null
                : (gruende.Contains("soll") ? "abweichung" : (gruende.Contains("soll-form") || gruende.Contains("soll-nicht-berechnet") || code == 2) ? null : "stimmt");
            o["vergleich"] = vgl;

            var urt = new Dictionary<string, object>();
            urt["exitcode"] = code;
            urt["gruende"] = gruende.ToArray();
            o["urteil"] = urt;

            var j = new JavaScriptSerializer();
            // Serialize throws beyond this limit, and Lauf treats that like a failed write.
            j.MaxJsonLength = 4194304;
            return j.Serialize(o) + "\r\n";
        }

        private static Dictionary<string, object> SignaturJson(Stand s)
        {
            var o = new Dictionary<string, object>();
            var vt = s.Vt;
            var sig = s.Sig;
            // Stricter than ok in Urteil: a valid status also needs a fingerprint before verified
            // data is reported.
            bool ok = vt != null && vt.Status == "Valid" && vt.Fingerabdruck.Length > 0;
            bool vorhanden = Vorhanden(s);

            // Null without a trust result; "keine" when no signature is present and the status is
            // not valid.
            o["status"] = vt == null ? null : (vorhanden || vt.Status == "Valid" ? vt.Status : "keine");
            o["code"] = vt == null ? null : (object) vt.Code;
            o["art"] = vt != null ? Leer(vt.Art) : null;

            // Fallback source for the fields below: the catalog's signature when the result is a
            // catalog one and it could be read, otherwise the embedded signature block.
            Signatur greif = (vt != null && vt.Art == "Katalog" && s.KatSig != null) ? s.KatSig : sig;
            // The specific signature that was verified, selected by index and fingerprint, and
            // only when ok.
            Signatur wirk = ok ? SigLeser.Waehle(greif, vt.SigIndex, vt.Fingerabdruck) : null;
            // Certificate details come from the verified result when ok and from the fallback
            // source otherwise.
            Zertifikatsatz satz = ok ? vt.Satz : (greif != null ? greif.Satz : null);
            o["signierer"] = ok ? Leer(Fenster.Sichtbar(vt.Signierer)) : (greif != null ? Leer(Fenster.Sichtbar(greif.Signierer)) : null);
            o["signierer_dn"] = satz != null ? Leer(Fenster.Sichtbar(satz.SigniererDN)) : null;
            o["aussteller"] = ok ? Leer(Fenster.Sichtbar(vt.Aussteller)) : (greif != null ? Leer(Fenster.Sichtbar(greif.Aussteller)) : null);
            o["aussteller_dn"] = satz != null ? Leer(Fenster.Sichtbar(satz.AusstellerDN)) : null;

            var kette = new List<string>();
            if (satz != null) foreach (var k in satz.Kette) kette.Add(Fenster.Sichtbar(k));
            o["kette"] = kette.ToArray();
            o["verfahren"] = satz != null ? Leer(satz.Verfahren) : null;
            o["schluessel"] = satz != null ? Leer(satz.Schluessel) : null;
            o["fingerabdruck_sha1"] = ok ? Klein(vt.Fingerabdruck) : (greif != null ? Klein(greif.Fingerabdruck) : null);
            o["seriennummer"] = satz != null ? Klein(satz.Seriennummer) : null;
            o["gueltig_von"] = satz != null ? Zeitpunkt(satz.GueltigVon) : null;
            // The fallback end date is used only when the source carries a fingerprint.
            o["gueltig_bis"] = ok ? Zeitpunkt(vt.GueltigBis)
                : (greif != null && greif.Fingerabdruck.Length > 0 ? Zeitpunkt(greif.GueltigBis) : null);
            o["richtlinie"] = satz != null ? satz.Art : null;

            var zs = new Dictionary<string, object>();
            // When ok, only the verified signature supplies timestamp type and authority, so a
            // null wirk leaves them null. Otherwise the fallback source does.
            Signatur zeitSignatur = wirk ?? (ok ? null : greif);
            zs["art"] = zeitSignatur != null && zeitSignatur.HatZeit ? Leer(zeitSignatur.ZeitArt) : null;
            zs["stelle"] = zeitSignatur != null && zeitSignatur.HatZeit ? Leer(Fenster.Sichtbar(zeitSignatur.Zeitstempelstelle)) : null;
            // The verified timestamp wins over the signature's own; both are converted to local
            // time.
            zs["zeit"] = (ok && vt.HatZeit) ? Zeitpunkt(vt.Zeit.ToLocalTime())
                : (zeitSignatur != null && zeitSignatur.HatZeit ? Zeitpunkt(zeitSignatur.Zeit.ToLocalTime()) : null);
            // Reported only for a verified signature.
            zs["angenommen"] = ok ? (object) vt.HatZeit : null;
            o["zeitstempel"] = zs;
            o["sperrlage_signaturzeit"] = ok ? Leer(vt.Sperrlage) : null;
            o["sperrlage_heute"] = ok ? Leer(vt.SperrlageHeute) : null;
            o["sperrliste_von"] = ok ? Zeitpunkt(vt.SperrlisteVon) : null;
            o["sperrliste_bis"] = ok ? Zeitpunkt(vt.SperrlisteBis) : null;
            o["widerruf_datum"] = ok ? Zeitpunkt(vt.WiderrufDatum) : null;
            // Always null here.
            o["widerruf_grund"] = null;
            o["vertrauenswuerdiger_herausgeber"] = (ok && vt.Herausgeber.Length > 0) ? vt.Herausgeber.ToLowerInvariant() : null;

            var eintraege = new List<object>();
            // Listed entries always come from the file's own signature block, also in the catalog
            // case, and stop after 8.
            var alle = sig != null ? sig.Alle : null;
            if (alle != null)
                for (int i = 0; i < alle.Length && i < 8; i++)
                {
                    var x = alle[i];
                    var e = new Dictionary<string, object>();
                    e["verfahren"] = Leer(x.Verfahren);
                    e["signierer"] = Leer(Fenster.Sichtbar(x.Signierer));
                    e["zeit"] = x.HatZeit ? Zeitpunkt(x.Zeit.ToLocalTime()) : null;
                    // Genau die Signatur, die geprüft wurde.
                    e["geprueft"] = ok && vt.Art != "Katalog" && i == vt.SigIndex
                        && string.Equals(x.Fingerabdruck, vt.Fingerabdruck, StringComparison.OrdinalIgnoreCase);
                    eintraege.Add(e);
                }
            o["signaturen"] = eintraege.ToArray();
            return o;
        }
    }
}
