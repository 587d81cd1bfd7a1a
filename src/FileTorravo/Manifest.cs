/*
 * Parses and checks a signed JSON update manifest and turns it into a Manifest object, or returns
 * null with a reason. Lies parses the text and rebuilds a canonical text from the parsed fields
 * through Kanonisch and Flach. It looks up the public key named in the signature block through
 * Oeffentlich and verifies the RSA signature over that canonical text before it reads any other
 * field. Only then are schema, product, channel, versions, MSI address, size, hash, timestamp,
 * notes and rollout checked one by one, and the first failure ends the parse. The small helpers
 * Feld, Ganz, Vier, Hex64 and Kurz read values leniently and shorten echoed values in error texts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace FileTorravo {
    /// <summary>Signiertes Manifest: SHA-256 mit RSA-PKCS#1.</summary>
    internal class Manifest {
        public const string PRODUKT = "File-TorraVo", KANAL = "stable", RECHNER = "downloads.example";
        /// <summary>
        /// SCHEMA is the only accepted "schema" value; HOECHSTENS_BYTES limits the UTF-8 size of
        /// the manifest text, 65536 bytes being the 64 KB named in the error message.
        /// </summary>
        public const int SCHEMA = 1, HOECHSTENS_BYTES = 65536;
        /// <summary>
        /// Upper bound in bytes for the "size" field, 52428800 = 50 × 1024 × 1024.
        /// </summary>
        public const long MSI_HOECHSTENS = 52428800;

        /// <summary>
        /// Each row pairs a key id, matched against signature.keyId by Oeffentlich, with an RSA
        /// public key in XML form for RSA.FromXmlString.
        /// </summary>
        public static string[,] Schluessel = new string[,] {
            { "update-2026",  "<RSAKeyValue><Modulus>uT6ESiJLHBXgE8L5OgDTp/jffwXrUm5ER9ubn91c3n++VQLHsUngM0ERrXEWhIQAyEHQIXG5UEPjvqsUzX+Waxzp1LZOEDIbALniJLhHqGidvYTT26gCkVvT17BanN63XZYztoDXM4kZjHTLgO9aQePxnHOlcEFwf2Gi6XUFuJrak/J4k/u9YyKIIHeRPNMPOVpcCH7XI1Zt98u387tgwF5w3/tEpC57uPEBS/rw5a7YfRzFwvchIxocRuGKXHCWeTtcfBgRJPQ1IZzAQDT74S5Fs3VKlUA/vNRunq4Tf3/WGk3csmkyVE3NP8bmXMsCtnNOdQYL0GL+XACsePhKAIGMFZdwpBrmZoM0PZov7st/LHjevh9UpwUac8UMEXsBMiyRMs70btDv7soWtJ2fQKfsGuomzX+hRvfhFndHXbIUJnU0Zz935/E6iamjoGjQ0cc02nHQxcqFuq29bTZaC2otDmvMyKqFmpNKTzJ1xTToBgkthQymkoA54bdMeVvX</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>" },
            { "update-2026r", "<RSAKeyValue><Modulus>mCdgRLGldlyPL60sHz1TyhZBA/4YJlnLlzDYDWsrl7zhLUodf9us++5ZcGMAk+s9L5AHB1+AqHTBms6VBa7BpJNhOAf7vvDMhXfGsDZoYXv4mr+BcdhaJfSxZDkxyWC+4kbqGNFvHpS/HxKAHh4QlQtIxtyMJT0vX2J1zTHCgwiitOoYzvFoMoxNR+CqTeZ80JVYXogiarTqArxq5yR5kytjgfIGVKT5o97n9bPurp59zfp0gYLg7B9eZxGyHEcapTF8Pcv1j6DX3Novzy6rCFjqwC6aQTlojq8z4oZSmrEy2DF45XzbXvl7JKOfCzN4OMEnQDIrSBTSR0adJsJiU4hp9neG0Cmw4lNYf8lCgKZ0f/WmZP7c3Keh4q1xiiuxjogSVrSOy5pZ69PUzo63dfGxcMQHQLQljXKTVpg/KuaCwGzIrex2+0bLLaOUAannowIfBcYOaHu8o1U43XIzq6IZGHOQ6xKTm0G2AWmKEIwqJvelWa2TrPR9TUu4woM/</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>" }
        };
        static readonly CultureInfo INV = CultureInfo.InvariantCulture;

        /// <summary>
        /// MindestVersion stays null when the manifest has no minimumVersion.
        /// </summary>
        public Version Version, MindestVersion;
        public string Kanal = "", Msi = "", Sha256 = "", Hinweise = "", SchluesselId = "";
        public long Groesse;
        /// <summary>
        /// Stays 100 when the manifest has no rollout object.
        /// </summary>
        public int RolloutProzent = 100;
        public DateTime Veroeffentlicht;

        public static string Text4(Version v) {
            return v == null ? "" : v.Major + "." + v.Minor + "." + Math.Max(0, v.Build) + "." + Math.Max(0, v.Revision);
        }

        /// <summary>Null bei Fehler, fehler haelt den Grund fest.</summary>
        public static Manifest Lies(string text, out string fehler) {
            fehler = "";
            try {
                if (string.IsNullOrEmpty(text)) { fehler = "Manifest leer"; return null; }
                // The byte limit is checked before parsing, so oversized input never reaches the
                // serializer.
                if (Encoding.UTF8.GetByteCount(text) > HOECHSTENS_BYTES) { fehler = "Manifest groesser als 64 KB"; return null; }
                System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                ser.MaxJsonLength = 131072;
                // Limits nesting depth, which also bounds how deep Flach recurses.
                ser.RecursionLimit = 8;
                Dictionary<string, object> d = ser.DeserializeObject(text) as Dictionary<string, object>;
                if (d == null) { fehler = "Manifest ist kein JSON-Objekt"; return null; }
                object sigO;
                Dictionary<string, object> sig = d.TryGetValue("signature", out sigO) ? sigO as Dictionary<string, object> : null;
                if (sig == null) { fehler = "Manifest ohne Signatur"; return null; }
                string alg = Feld(sig, "alg"), keyId = Feld(sig, "keyId"), sigB64 = Feld(sig, "value");
                if (alg != "RS256") { fehler = "Signaturverfahren nicht erlaubt: " + Kurz(alg); return null; }
                string pub = Oeffentlich(keyId);
                if (pub == null) { fehler = "Schluessel unbekannt: " + Kurz(keyId); return null; }
                // The signed text is rebuilt from the parsed dictionary, so whitespace and key
                // order in the raw JSON do not affect verification.
                string content = Kanonisch(d);
                byte[] sigRoh;
                // A malformed base64 value is reported separately instead of falling through to
                // the generic catch.
                try { sigRoh = Convert.FromBase64String(sigB64); }
                catch { fehler = "Signatur nicht lesbar"; return null; }
                bool gueltig;
                using (RSA rsa = RSA.Create()) {
                    rsa.FromXmlString(pub);
                    // Hashes the UTF-8 bytes of the canonical text with SHA-256 and checks a
                    // PKCS#1 v1.5 signature.
                    gueltig = rsa.VerifyData(Encoding.UTF8.GetBytes(content), sigRoh, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
                if (!gueltig) { fehler = "Signatur ungueltig"; return null; }

                Manifest m = new Manifest();
                m.SchluesselId = keyId;
                // All content checks run only after the signature has passed. Ganz accepts only
                // JSON integers, so "schema":"1" as a string yields -1 and fails.
                if (Ganz(d, "schema", -1) != SCHEMA) { fehler = "Schema nicht unterstuetzt: " + Kurz(Feld(d, "schema")); return null; }
                if (Feld(d, "product") != PRODUKT) { fehler = "Fremdes Produkt: " + Kurz(Feld(d, "product")); return null; }
                m.Kanal = Feld(d, "channel");
                if (m.Kanal != KANAL) { fehler = "Kanal " + Kurz(m.Kanal) + " statt " + KANAL; return null; }
                m.Version = Vier(Feld(d, "version"));
                if (m.Version == null) { fehler = "Version ungueltig: " + Kurz(Feld(d, "version")); return null; }
                string mind = Feld(d, "minimumVersion");
                if (mind.Length > 0) { m.MindestVersion = Vier(mind); if (m.MindestVersion == null) { fehler = "minimumVersion ungueltig: " + Kurz(mind); return null; } }
                m.Msi = Feld(d, "msi");
                string grund;
                if (!AdresseErlaubt(m.Msi, ".msi", out grund)) { fehler = "MSI-Adresse: " + grund; return null; }
                m.Groesse = Ganz(d, "size", -1);
                // A missing or non-integer size yields -1 and is rejected by the lower bound.
                if (m.Groesse <= 0 || m.Groesse > MSI_HOECHSTENS) { fehler = "Groesse nicht erlaubt: " + Kurz(Feld(d, "size")); return null; }
                // Lowercasing first lets uppercase hex pass Hex64, which accepts only lowercase.
                m.Sha256 = Feld(d, "sha256").ToLowerInvariant();
                if (!Hex64(m.Sha256)) { fehler = "SHA-256 ungueltig"; return null; }
                DateTime veroeffentlicht;
                // Only whole-second or millisecond UTC stamps with a literal Z are accepted;
                // AssumeUniversal with AdjustToUniversal keeps the value in UTC for the comparison
                // below.
                if (!DateTime.TryParseExact(Feld(d, "published"), new string[] { "yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:ss.fff'Z'" }, INV, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out veroeffentlicht)) { fehler = "Zeitstempel ungueltig: " + Kurz(Feld(d, "published")); return null; }
                // One day of tolerance allows for clock skew between publisher and client.
                if (veroeffentlicht > DateTime.UtcNow.AddDays(1)) { fehler = "Zeitstempel in der Zukunft: " + Kurz(Feld(d, "published")); return null; }
                m.Veroeffentlicht = veroeffentlicht;
                m.Hinweise = Feld(d, "notes");
                if (m.Hinweise.Length > 0 && !m.Hinweise.StartsWith("https://", StringComparison.Ordinal)) { fehler = "notes ist keine https-Adresse"; return null; }
                object rolO;
                if (d.TryGetValue("rollout", out rolO)) {
                    Dictionary<string, object> rol = rolO as Dictionary<string, object>;
                    // A rollout value that is not an object gives -1 and fails the range check, so
                    // the cast to int below always sees 0 to 100.
                    long p = rol == null ? -1 : Ganz(rol, "percent", -1);
                    if (p < 0 || p > 100) { fehler = "rollout.percent ungueltig"; return null; }
                    m.RolloutProzent = (int)p;
                }
                return m;
            } catch (Exception ex) { fehler = "Manifest nicht lesbar: " + ex.Message; return null; }
        }

        /// <summary>Feld=Wert, eine Zeile je Feld, mit Feldnamen sortiert (Ordinal), ohne signature.</summary>
        public static string Kanonisch(Dictionary<string, object> d) {
            // Example: {"schema":1,"rollout":{"percent":50},"product":"File-TorraVo"} flattens and
            // sorts to "product=File-TorraVo\nrollout.percent=50\nschema=1".
            List<string> zeilen = new List<string>();
            Flach(d, "", zeilen);
            zeilen.Sort(StringComparer.Ordinal);
            return string.Join("\n", zeilen.ToArray());
        }

        /// <summary>
        /// Walks nested objects depth-first and builds dotted paths, so a nested "a":{"b":true}
        /// becomes "a.b=true".
        /// </summary>
        private static void Flach(Dictionary<string, object> d, string vor, List<string> zeilen) {
            foreach (KeyValuePair<string, object> kv in d) {
                // Only the top-level signature block is skipped; a nested key named signature is
                // still flattened and signed.
                if (vor.Length == 0 && kv.Key == "signature") continue;
                string name = kv.Key ?? "";
                // Names with '.', '=' or line breaks are rejected, because they could make two
                // different documents flatten to the same lines.
                if (name.Length == 0 || name.IndexOfAny(new char[] { '.', '=', '\n', '\r' }) >= 0) throw new FormatException("Feldname nicht erlaubt");
                string pfad = vor.Length > 0 ? vor + "." + name : name;
                object wert = kv.Value;
                if (wert == null) throw new FormatException("Feld " + pfad + " ist null");
                Dictionary<string, object> unterobjekt = wert as Dictionary<string, object>;
                if (unterobjekt != null) { Flach(unterobjekt, pfad, zeilen); continue; }
                string text;
                // Anything other than bool, int, long, string or a nested object, for example an
                // array, throws, so such fields cannot appear in a signed manifest.
                if (wert is bool) text = (bool)wert ? "true" : "false";
                else if (wert is int) text = ((int)wert).ToString(INV);
                else if (wert is long) text = ((long)wert).ToString(INV);
                else if (wert is string) { text = (string)wert; if (text.IndexOf('\n') >= 0 || text.IndexOf('\r') >= 0) throw new FormatException("Feld " + pfad + " enthaelt einen Zeilenumbruch"); }
                else throw new FormatException("Feld " + pfad + " hat einen nicht erlaubten Typ");
                zeilen.Add(pfad + "=" + text);
            }
        }

        /// <summary>
        /// Linear search over the key table; an unknown id returns null, which Lies reports as an
        /// unknown key.
        /// </summary>
        private static string Oeffentlich(string id) {
            for (int i = 0; i < Schluessel.GetLength(0); i++) if (Schluessel[i, 0] == id) return Schluessel[i, 1];
            return null;
        }

        // Prueft https, Port, Benutzerangabe, Rechner, Endung, Abfrage und Anker.
        public static bool AdresseErlaubt(string adresse, string endung, out string grund) {
            grund = "";
            Uri u;
            // The 500-character cap is checked before Uri.TryCreate parses the text.
            if (string.IsNullOrEmpty(adresse) || adresse.Length > 500 || !Uri.TryCreate(adresse, UriKind.Absolute, out u)) { grund = "keine gueltige Adresse"; return false; }
            if (u.Scheme != Uri.UriSchemeHttps) { grund = "nur https erlaubt"; return false; }
            if (!u.IsDefaultPort || u.UserInfo.Length > 0) { grund = "Port oder Benutzerangabe nicht erlaubt"; return false; }
            if (u.Host != RECHNER) { grund = "Rechner nicht erlaubt: " + Kurz(u.Host); return false; }
            // The extension is compared case-insensitively, so ".../setup.MSI" passes; an empty
            // endung skips the check.
            if (endung.Length > 0 && !u.AbsolutePath.EndsWith(endung, StringComparison.OrdinalIgnoreCase)) { grund = "keine " + endung + "-Datei"; return false; }
            if (u.Query.Length > 0 || u.Fragment.Length > 0) { grund = "Abfrage oder Anker nicht erlaubt"; return false; }
            return true;
        }

        private static string Feld(Dictionary<string, object> d, string k) {
            // Converts any present value to text with invariant culture, so numbers and booleans
            // can also be compared as strings; missing or null gives "".
            object v; return d != null && d.TryGetValue(k, out v) && v != null ? Convert.ToString(v, INV) : "";
        }
        private static long Ganz(Dictionary<string, object> d, string k, long vorgabe) {
            object v; if (d == null || !d.TryGetValue(k, out v) || v == null) return vorgabe;
            // Only int and long count as integers; strings and other number types return vorgabe.
            if (v is int) return (int)v; if (v is long) return (long)v; return vorgabe;
        }
        private static Version Vier(string s) {
            // Exactly four dot-separated parts are required, so "1.2.3" is rejected although
            // Version.TryParse would accept it.
            if (string.IsNullOrEmpty(s) || s.Length > 30 || s.Split(new char[] { '.' }).Length != 4) return null;
            // Allowing only digits and dots rules out signs and spaces that Version.TryParse might
            // accept.
            foreach (char c in s) if ((c < '0' || c > '9') && c != '.') return null;
            Version v;
            if (!Version.TryParse(s, out v)) return null;
            // Each part is capped at 65535, matching the 16-bit fields of Windows file versions.
            if (v.Major > 65535 || v.Minor > 65535 || v.Build > 65535 || v.Revision > 65535) return null;
            return v;
        }
        private static bool Hex64(string s) {
            if (s == null || s.Length != 64) return false;
            foreach (char c in s) if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f'))) return false;
            return true;
        }
        /// <summary>
        /// Limits echoed values to 60 characters plus "..." in error texts; null becomes "".
        /// </summary>
        private static string Kurz(string s) { s = s ?? ""; return s.Length > 60 ? s.Substring(0, 60) + "..." : s; }
    }
}
