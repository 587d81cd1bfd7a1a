/*
 * Finds the expected hash for a file in a hash file lying next to it. Suche tries per-file names
 * first and then shared list names. Pruefe reads each candidate with a size cap, and Lies decodes
 * the text and parses each line with Zerlege. The first candidate that yields a hash wins; if none
 * does, the first readable one is returned with an empty Hex. Failures end as "no find" rather
 * than an exception.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace FileTorravo
{
    // Die Hash-Beilage neben einer HERUNTERGELADENEN Datei (.sha256,
    // .sha512, .sha1, .md5, SHA256SUMS, SHA512SUMS, checksums.txt).
    //
    // Irgendwo in der Beilage steht der Hash der GESUCHTEN Datei. Darum:
    //   a) mit Dateiname: das Vorkommen zählen, das ZU DIESER Datei gehört;
    //   b) ohne Dateiname (nur Einzelbeilage): nur wenn genau EIN Hash drinsteht.
    public static class Sidecar
    {
        // Mehr wird nicht gelesen; eine dabei abgeschnittene letzte Zeile
        // fällt weg.
        public const int HOECHSTENS = 65536;

        /// <summary>
        /// Accepted hex lengths, one per digest named in the BSD and table patterns; a matched
        /// pattern with any other length is dropped.
        /// </summary>
        private static readonly int[] LAENGEN = new int[] { 32, 40, 64, 96, 128 };

        // null = nichts passendes.
        public static string Lies(byte[] inhalt, string dateiname, bool einzel, out string zeile, out bool ohneName)
        {
            zeile = "";
            ohneName = false;
            // Empty content or no target name gives null.
            if (inhalt == null || inhalt.Length == 0 || string.IsNullOrEmpty(dateiname)) return null;

            string text = Text(inhalt);
            if (text == null) return null;

            string norm = Norm(dateiname);
            var passend = new System.Collections.Generic.List<string[]>();
            var andere = new System.Collections.Generic.List<string[]>();
            // Trim also strips the \r of CRLF lines, and lines longer than 1024 characters are
            // skipped.
            foreach (string roh in text.Split('\n'))
            {
                string z = roh.Trim();
                if (z.Length == 0 || z.Length > 1024) continue;
                string hex, name;
                if (!Zerlege(z, out hex, out name)) continue;
                // The entry keeps the normalized hash and the trimmed line for display.
                var eintrag = new string[] { hex, z };
                andere.Add(eintrag);
                // Every parsed line lands in andere, named or not. A name match compares only the
                // last path part, NFC-normalized and case-insensitive, e.g. "dist/Setup.EXE"
                // matches "setup.exe".
                if (name != null && string.Equals(Norm(name), norm, StringComparison.OrdinalIgnoreCase)) passend.Add(eintrag);
            }
            if (passend.Count == 1) { zeile = passend[0][1]; return passend[0][0]; }
            // Two or more name matches return null even when their hashes agree.
            if (passend.Count > 1) return null; // mehrdeutig
            // Without a name match, only a per-file hash file with exactly one parsed line is
            // accepted, flagged ohneName; a shared list never is.
            if (einzel && andere.Count == 1) { zeile = andere[0][1]; ohneName = true; return andere[0][0]; }
            return null;
        }

        private static bool Zerlege(string z, out string hex, out string name)
        {
            hex = null; name = null;
            // The patterns are tried in this order. Bare hex and separated pairs yield no name,
            // and pairs lose their separators, e.g. 32 colon-joined pairs become 64 characters.
            Match m = BSD.Match(z);
            if (m.Success) { hex = m.Groups[2].Value; name = m.Groups[1].Value; }
            else if ((m = TABELLE.Match(z)).Success) { hex = m.Groups[1].Value; name = m.Groups[2].Value; }
            else if ((m = GNU.Match(z)).Success) { hex = m.Groups[1].Value; name = m.Groups[2].Value; }
            else if (NUR.IsMatch(z)) hex = z;
            else if (PAARE.IsMatch(z)) hex = z.Replace(" ", "").Replace(":", "").Replace("-", "");
            else return false;
            if (Array.IndexOf(LAENGEN, hex.Length) < 0) return false;
            hex = hex.ToLowerInvariant();
            if (name != null)
            {
                name = name.Trim();
                // A blank name makes the line count as unnamed.
                if (name.Length == 0) name = null;
            }
            return true;
        }

        // Nur der letzte Pfadteil, NFC-normalisiert.
        private static string Norm(string name)
        {
            int i = Math.Max(name.LastIndexOf('/'), name.LastIndexOf('\\'));
            string s = i >= 0 ? name.Substring(i + 1) : name;
            // If Normalize throws on malformed text, the unnormalized name is used.
            try { s = s.Normalize(NormalizationForm.FormC); } catch { }
            return s.Trim();
        }

        // Höchstens HOECHSTENS Byte; ist die Datei länger, bleibt die dabei
        // angeschnittene Zeile stumm.
        private static string Text(byte[] b)
        {
            // Pruefe reads one byte more than HOECHSTENS, which is how gekappt gets detected.
            int n = Math.Min(b.Length, HOECHSTENS);
            int off = 0;
            bool gekappt = b.Length > HOECHSTENS;
            // Without a byte order mark the text is decoded as UTF-8, replacing invalid bytes
            // instead of throwing. A UTF-8 mark is skipped, and UTF-16 LE/BE marks switch the
            // encoding.
            Encoding enc = new UTF8Encoding(false, false);
            if (n >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) off = 3;
            else if (n >= 2 && b[0] == 0xFF && b[1] == 0xFE) { enc = Encoding.Unicode; off = 2; }
            else if (n >= 2 && b[0] == 0xFE && b[1] == 0xFF) { enc = Encoding.BigEndianUnicode; off = 2; }
            string s;
            try { s = enc.GetString(b, off, n - off); } catch { return null; }
            if (s.IndexOf('\0') >= 0) return null; // Binärdatei, nicht Text
            if (gekappt)
            {
                int nl = s.LastIndexOf('\n');
                // Keeps the text up to the last newline; cut text without any newline becomes
                // empty.
                s = nl < 0 ? "" : s.Substring(0, nl);
            }
            return s;
        }

        /// <summary>
        /// One examined hash file; an empty Hex means it was read but gave no usable hash.
        /// </summary>
        public sealed class Fund
        {
            public string Beilage = "";
            public bool Einzel;
            public string Hex = "";
            public string Zeile = "";
            public bool OhneName;
        }

        /// <summary>
        /// Array order is search order. Per-file names are appended to the file name, e.g.
        /// "setup.exe.sha256"; shared names are looked up in the same folder.
        /// </summary>
        public static readonly string[] EINZEL = { ".sha256", ".sha512", ".sha1", ".md5" };
        public static readonly string[] SAMMEL = { "SHA256SUMS", "SHA512SUMS", "checksums.txt" };

        // Keine Beilage → null. Ein nicht lesbares Verzeichnis zählt als
        // "kein Fund".
        public static Fund Suche(string pfad, Dateistand stand)
        {
            try
            {
                // Prefers the path of the opened file over the given one.
                string d = stand != null && !string.IsNullOrEmpty(stand.Pfad) ? stand.Pfad : pfad;
                if (string.IsNullOrEmpty(d)) return null;
                string dir = Path.GetDirectoryName(d);
                string name = Path.GetFileName(d);
                if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(name)) return null;
                // Kept so a hash file without a usable hash is still reported when nothing better
                // turns up.
                Fund ersterOhneTreffer = null;
                foreach (string s in EINZEL)
                {
                    Fund f = Pruefe(Path.Combine(dir, name + s), name, true, stand);
                    if (f != null)
                    {
                        if (f.Hex.Length > 0) return f;
                        if (ersterOhneTreffer == null) ersterOhneTreffer = f;
                    }
                }
                foreach (string s in SAMMEL)
                {
                    Fund f = Pruefe(Path.Combine(dir, s), name, false, stand);
                    if (f != null)
                    {
                        if (f.Hex.Length > 0) return f;
                        if (ersterOhneTreffer == null) ersterOhneTreffer = f;
                    }
                }
                return ersterOhneTreffer;
            }
            catch { return null; }
        }

        private static Fund Pruefe(string beilage, string name, bool einzel, Dateistand stand)
        {
            try
            {
                string p = Pfade.Zugriff(beilage);
                if (!File.Exists(p)) return null;
                FileAttributes a = File.GetAttributes(p);
                // Links and folders are never read.
                if ((a & FileAttributes.ReparsePoint) != 0 || (a & FileAttributes.Directory) != 0) return null;
                // Skips a candidate that is the checked file itself.
                if (stand != null && stand.Derselbe(p)) return null;
                byte[] inhalt;
                // Shared read, write and delete access so the hash file is not locked against
                // other programs.
                using (FileStream fs = new FileStream(p, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    // Reading one byte past HOECHSTENS lets Text notice truncation. Read may
                    // return fewer bytes than asked, so the loop runs until the buffer is full or
                    // the file ends, and the buffer shrinks if the file was shorter.
                    int want = (int) Math.Min(fs.Length, HOECHSTENS + 1);
                    inhalt = new byte[want];
                    int got = 0;
                    while (got < want)
                    {
                        int m = fs.Read(inhalt, got, want - got);
                        if (m <= 0) break;
                        got += m;
                    }
                    if (got < want) Array.Resize(ref inhalt, got);
                }
                var fund = new Fund();
                fund.Beilage = Path.GetFileName(beilage);
                fund.Einzel = einzel;
                string zeile;
                bool ohne;
                string hex = Lies(inhalt, name, einzel, out zeile, out ohne);
                if (hex != null)
                {
                    fund.Hex = hex;
                    fund.Zeile = zeile;
                    fund.OhneName = ohne;
                }
                return fund;
            }
            catch { return null; }
        }

        /// <summary>
        /// E.g. "SHA256 (setup.exe) = &lt;hex&gt;"; the greedy name group reaches the last ")"
        /// before "=".
        /// </summary>
        private static readonly Regex BSD = new Regex(@"^(?:MD5|SHA-?1|SHA-?256|SHA-?384|SHA-?512)\s*\((.+)\)\s*=\s*([0-9A-Fa-f]+)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Algorithm, hash and name separated by whitespace.
        /// </summary>
        private static readonly Regex TABELLE = new Regex(@"^(?:MD5|SHA1|SHA256|SHA384|SHA512)\s+([0-9A-Fa-f]{32,128})\s+(.+)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Hash, whitespace, an optional '*' marker, then the name.
        /// </summary>
        private static readonly Regex GNU = new Regex(@"^([0-9A-Fa-f]{32,128})\s+\*?(.+)$");
        private static readonly Regex NUR = new Regex(@"^[0-9A-Fa-f]{32,128}$");
        /// <summary>
        /// Needs at least two pairs.
        /// </summary>
        private static readonly Regex PAARE = new Regex(@"^[0-9A-Fa-f]{2}(?:[ :\-][0-9A-Fa-f]{2})+$");
    }
}
