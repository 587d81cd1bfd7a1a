/*
 * Tests the update check by building manifest JSON, signing it with a throwaway RSA key, and
 * passing it to Netz.Antwort or Manifest.Lies to check acceptance and each rejection reason.
 * Testschluessel temporarily adds that key to Manifest.Schluessel, so every manifest check must
 * run inside its using block. Testregister points Netz at throwaway registry branches for tests
 * that remember results. Antwort wraps text in a stream and defaults status, origin and length to
 * those of a good response, and Fehler asserts rejection and returns the reason. Version parsing,
 * comparison and lookup of the remembered package are covered too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using Xunit;

namespace FileTorravo.Tests
{
    /// <summary>Updatesuche: signiertes Manifest durch Netz.Antwort, Gründe, Manifestregeln, gemerkter Fund.</summary>
    public class UpdateTests
    {
        /// <summary>
        /// keyId written into every signature; Manifest finds the matching key only while a
        /// Testschluessel adds a row under this id.
        /// </summary>
        private const string KENNUNG = "test-schluessel";
        /// <summary>
        /// One key for the whole test run: its public half goes into the key table and its private
        /// half signs every manifest.
        /// </summary>
        private static readonly RSA schluessel = RSA.Create();
        /// <summary>
        /// Default origin for Antwort; plain http, another port or another host is rejected with
        /// the reason "status".
        /// </summary>
        private static readonly Uri ABLAGE = new Uri(Netz.MANIFEST);
        /// <summary>
        /// Upper-case hex; the tests expect it back lower-cased from Stand.Sha256 and Paketsoll.
        /// </summary>
        private const string SHA = "9F86D081884C7D659A2FEAA0C55AD015A3BF4F1B2B0B822CD15D6C15B0F00A08";

        /// <summary>Ein gültiges Manifest; aendere greift vor dem Signieren ein, nachher nach dem Signieren.</summary>
        private static string Manifesttext(Action<Dictionary<string, object>> aendere = null, Action<Dictionary<string, object>> nachher = null)
        {
            // Baseline that passes every field rule, so each test changes one field to provoke
            // exactly one reason.
            var d = new Dictionary<string, object>
            {
                { "schema", 1 }, { "product", "File-TorraVo" }, { "channel", "stable" },
                { "version", "46.11.9.0" }, { "msi", "https://downloads.example/file-torravo/File-TorraVo-46.11.9.msi" },
                { "size", 31457280 }, { "sha256", SHA }, { "published", "2024-05-01T10:00:00Z" }
            };
            // Runs before signing, so the signature covers the change and only the field rules can
            // reject it.
            if (aendere != null) aendere(d);
            var ser = new JavaScriptSerializer();
            // Signiert wird der Text aus dem gelesenen JSON, wie Manifest.Lies ihn nachbildet
            var gelesen = (Dictionary<string, object>)ser.DeserializeObject(ser.Serialize(d));
            string inhalt;
            // The signature entry is only added afterwards, so the signed text is the manifest
            // without it.
            try { inhalt = Manifest.Kanonisch(gelesen); }
            catch (FormatException) { inhalt = ""; }   // solche Felder lehnt schon Kanonisch ab
            // PKCS#1 v1.5 padding over SHA-256 of the UTF-8 bytes is the scheme named "RS256" in
            // the next line.
            byte[] sig = schluessel.SignData(Encoding.UTF8.GetBytes(inhalt), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            d["signature"] = new Dictionary<string, object> { { "alg", "RS256" }, { "keyId", KENNUNG }, { "value", Convert.ToBase64String(sig) } };
            // Runs after signing: used to tamper with fields or with the signature block itself.
            if (nachher != null) nachher(d);
            return ser.Serialize(d);
        }

        /// <summary>Setzt den Testschlüssel zu den echten und stellt die Tabelle danach wieder her.</summary>
        private sealed class Testschluessel : IDisposable
        {
            /// <summary>
            /// Captured before the constructor body runs. The table is replaced rather than changed
            /// in place, so this original array is restored intact.
            /// </summary>
            private readonly string[,] alt = Manifest.Schluessel;

            public Testschluessel()
            {
                // Copies every (key id, key) row and appends one, so the real keys stay usable,
                // which the wrong-key case at 152 relies on.
                var neu = new string[alt.GetLength(0) + 1, 2];
                for (int i = 0; i < alt.GetLength(0); i++) { neu[i, 0] = alt[i, 0]; neu[i, 1] = alt[i, 1]; }
                neu[alt.GetLength(0), 0] = KENNUNG;
                // false exports only the public parameters, as a verifier needs.
                neu[alt.GetLength(0), 1] = schluessel.ToXmlString(false);
                Manifest.Schluessel = neu;
            }

            public void Dispose() { Manifest.Schluessel = alt; }
        }

        /// <summary>
        /// -2 means "use the real byte count"; -1 cannot be the default because callers pass it to
        /// simulate an unknown length.
        /// </summary>
        private static Netz.Stand Antwort(string text, out string grund, HttpStatusCode status = HttpStatusCode.OK, Uri herkunft = null, long laenge = -2)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            using (var s = new MemoryStream(b))
                return Netz.Antwort(status, herkunft ?? ABLAGE, laenge == -2 ? b.Length : laenge, s, out grund);
        }

        /// <summary>
        /// Fails the test if Lies accepts the manifest, and otherwise returns its reason text.
        /// </summary>
        private static string Fehler(Action<Dictionary<string, object>> aendere = null, Action<Dictionary<string, object>> nachher = null)
        {
            string f;
            Manifest m = Manifest.Lies(Manifesttext(aendere, nachher), out f);
            Assert.True(m == null, "angenommen statt abgelehnt");
            return f;
        }

        private static Dictionary<string, object> Sig(Dictionary<string, object> d) { return (Dictionary<string, object>)d["signature"]; }

        [Fact]
        public void Updatesuche_SigniertesManifestUndUnerreichbarerServer()
        {
            // Both scopes are needed: the key for the manifest, and the registry branches because
            // Frage records its outcome.
            using (new Testschluessel())
            using (new Testregister())
            {
                // Ein signiertes Manifest, wie es vom Server käme
                string grund;
                Netz.Stand s = Antwort(Manifesttext(), out grund);
                Assert.NotNull(s);
                Assert.Equal("aktuell", grund);
                Assert.Equal("46.11.9", s.Version);
                Assert.Equal("File-TorraVo-46.11.9.msi", s.Msi);
                Assert.Equal(SHA.ToLowerInvariant(), s.Sha256);

                // Kein Netz hier: die Suche scheitert und merkt sich das
                DateTime vor = DateTime.Now;
                // There is no network here, so the query returns null; the 20-second bound checks
                // that it gives up rather than hanging.
                Assert.Null(Netz.Frage(new Version(1, 0, 0, 0)));
                Assert.True((DateTime.Now - vor).TotalSeconds < 20);
                Assert.Equal("unerreichbar", Netz.Ergebnis());
                // A failed search still counts as a check: it is not due again and a check time is
                // recorded.
                Assert.False(Netz.Faellig());
                Assert.NotEqual(DateTime.MinValue, Netz.GeprueftZeit());
            }
        }

        [Fact]
        public void Antwort_GruendeDerAblehnung()
        {
            using (new Testschluessel())
            {
                string g, gut = Manifesttext();
                // 302 gives "umleitung"; any other non-OK status, such as 404, gives "status".
                Assert.Null(Antwort(gut, out g, HttpStatusCode.Found));
                Assert.Equal("umleitung", g);
                Assert.Null(Antwort(gut, out g, HttpStatusCode.NotFound));
                Assert.Equal("status", g);
                // Herkunft: nur https, Standardport, die Ablage des Manifests
                foreach (string fremd in new[] { "http://downloads.ixretor.example/file-torravo/manifest.json",
                    "https://downloads.ixretor.example:8443/file-torravo/manifest.json", "https://www.ixretor.example/manifest.json" })
                {
                    Assert.Null(Antwort(gut, out g, HttpStatusCode.OK, new Uri(fremd)));
                    Assert.Equal("status", g);
                }
                // Übergroß laut Kopf oder erst beim Lesen (Länge unbekannt)
                Assert.Null(Antwort(gut, out g, HttpStatusCode.OK, null, 65537));
                Assert.Equal("gross", g);
                // The length is unknown (-1), so the limit must trip while reading. The padding is
                // ASCII, so 65537 characters make 65537 bytes.
                Assert.Null(Antwort(gut + new string(' ', 65537 - gut.Length), out g, HttpStatusCode.OK, null, -1));
                Assert.Equal("gross", g);
                // Genau 64 KiB samt Byte-Order-Mark geht noch
                string bom = "\ufeff" + gut + new string(' ', 65536 - 3 - gut.Length);
                Assert.NotNull(Antwort(bom, out g, HttpStatusCode.OK, null, -1));
                Assert.Equal("aktuell", g);
                Assert.Null(Antwort(Manifesttext(nachher: d => d["version"] = "47.0.0.0"), out g));
                Assert.Equal("signatur", g);
                Assert.Null(Antwort("kein JSON", out g));
                Assert.Equal("manifest", g);
            }
            // Fehler der Anfrage selbst
            Assert.Equal("proxy", Netz.GrundAus(WebExceptionStatus.ProtocolError, 407));
            Assert.Equal("umleitung", Netz.GrundAus(WebExceptionStatus.ProtocolError, 301));
            Assert.Equal("status", Netz.GrundAus(WebExceptionStatus.ProtocolError, 500));
            Assert.Equal("unerreichbar", Netz.GrundAus(WebExceptionStatus.NameResolutionFailure, 0));
        }

        [Fact]
        public void Manifest_Signaturregeln()
        {
            using (new Testschluessel())
            {
                Assert.StartsWith("Schluessel unbekannt", Fehler(nachher: d => Sig(d)["keyId"] = "fremd"));
                Assert.StartsWith("Signaturverfahren nicht erlaubt", Fehler(nachher: d => Sig(d)["alg"] = "RS512"));
                // Nach dem Signieren verändert, auch unten in einem Unterobjekt namens signature
                Assert.Equal("Signatur ungueltig", Fehler(nachher: d => d["size"] = 1));
                // The nested key named signature is signed as "a" and then changed to "b"; the
                // rejection shows it is covered by the signature like any other field.
                Assert.Equal("Signatur ungueltig", Fehler(d => d["rollout"] = new Dictionary<string, object> { { "signature", "a" } },
                    d => ((Dictionary<string, object>)d["rollout"])["signature"] = "b"));
                // Ein echter Schlüssel, aber nicht der, mit dem signiert wurde
                Assert.Equal("Signatur ungueltig", Fehler(nachher: d => Sig(d)["keyId"] = "update-2026"));
                // "%%" is not valid Base64, so the signature cannot even be decoded.
                Assert.Equal("Signatur nicht lesbar", Fehler(nachher: d => Sig(d)["value"] = "%%"));
                Assert.Equal("Manifest ohne Signatur", Fehler(nachher: d => d.Remove("signature")));
                // Felder ohne feste Textform oder mehrdeutige Namen
                Assert.StartsWith("Manifest nicht lesbar", Fehler(d => d["size"] = 1.5));
                Assert.StartsWith("Manifest nicht lesbar", Fehler(d => d["a.b"] = "x"));
                Assert.StartsWith("Manifest nicht lesbar", Fehler(d => d["notes"] = null));
            }
        }

        [Fact]
        public void Manifest_Feldregeln()
        {
            using (new Testschluessel())
            {
                Assert.StartsWith("Schema nicht unterstuetzt", Fehler(d => d["schema"] = 2));
                Assert.StartsWith("Fremdes Produkt", Fehler(d => d["product"] = "File-Torravo"));
                Assert.StartsWith("Kanal", Fehler(d => d["channel"] = "beta"));
                // Each version must have four parts, each 0 to 65535: these have three parts, a
                // part above the range, and a negative part.
                foreach (string v in new[] { "46.11.9", "46.11.9.70000", "46.11.9.-1" })
                    Assert.StartsWith("Version ungueltig", Fehler(d => d["version"] = v));
                Assert.StartsWith("minimumVersion ungueltig", Fehler(d => d["minimumVersion"] = "1.0"));
                var msi = new Dictionary<string, string>
                {
                    { "http://downloads.example/a.msi", "nur https" },
                    { "https://downloads.example:8443/a.msi", "Port" },
                    { "https://cdn.downloads.example/a.msi", "Rechner" },
                    { "https://downloads.example/a.exe", "keine .msi" },
                    { "https://downloads.example/a.msi?x=1", "Abfrage" },
                    { "a.msi", "keine gueltige" }
                };
                foreach (var a in msi)
                    Assert.Contains(a.Value, Fehler(d => d["msi"] = a.Key));
                // 0 is too small, 52428801 is one byte over 50 MiB (52428800), and "100" is a
                // string rather than a number.
                foreach (object g in new object[] { 0, 52428801L, "100" })
                    Assert.StartsWith("Groesse", Fehler(d => d["size"] = g));
                Assert.Equal("SHA-256 ungueltig", Fehler(d => d["sha256"] = SHA.Replace('F', 'G')));
                Assert.StartsWith("Zeitstempel ungueltig", Fehler(d => d["published"] = "2024-05-01T10:00:00+02:00"));
                // Two days ahead is rejected while twelve hours ahead (197) is accepted, so the
                // tolerance lies between.
                Assert.StartsWith("Zeitstempel in der Zukunft", Fehler(d => d["published"] = DateTime.UtcNow.AddDays(2).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'")));
                Assert.Equal("notes ist keine https-Adresse", Fehler(d => d["notes"] = "http://downloads.example/notes"));
                Assert.Equal("rollout.percent ungueltig", Fehler(d => d["rollout"] = new Dictionary<string, object> { { "percent", 101 } }));
                // rollout must be an object; a bare number is rejected like an out-of-range
                // percent.
                Assert.Equal("rollout.percent ungueltig", Fehler(d => d["rollout"] = 50));

                // Was angenommen wird: ein Tag Vorlauf, Millisekunden, Angaben mit Vorgabe
                string f;
                Manifest m = Manifest.Lies(Manifesttext(d =>
                {
                    d["published"] = DateTime.UtcNow.AddHours(12).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
                    d["rollout"] = new Dictionary<string, object> { { "percent", 20 } };
                    d["minimumVersion"] = "40.0.0.0";
                    d["notes"] = "https://www.ixretor.example/notes";
                }), out f);
                Assert.True(m != null, f);
                Assert.Equal(20, m.RolloutProzent);
                Assert.Equal(new Version(40, 0, 0, 0), m.MindestVersion);
                m = Manifest.Lies(Manifesttext(), out f);
                // Without these fields, rollout defaults to 100 percent and there is no minimum
                // version.
                Assert.Equal(100, m.RolloutProzent);
                Assert.Null(m.MindestVersion);
            }
        }

        [Fact]
        public void Fassung_UndNeuer()
        {
            Assert.Equal(new Version(1, 2, 3), Netz.Fassung("1.2.3"));
            // Höchstens 23 Zeichen, nur Ziffern und Punkte (Version.TryParse ließe Zeichen und Leerraum durch)
            Assert.Equal(new Version(1, 2, 3), Netz.Fassung("0000000000000000001.2.3"));
            foreach (string s in new[] { null, "", "00000000000000000001.2.3", "1", "+1.2", " 1.2", "1.2a" })
                Assert.Null(Netz.Fassung(s));
            var eigene = new Version(46, 11, 9);
            Assert.True(Netz.Neuer("46.11.10", eigene));
            Assert.True(Netz.Neuer("46.11.9.1", eigene));
            // Fehlende Stellen zählen als 0
            Assert.False(Netz.Neuer("46.11.9.0", eigene));
            Assert.False(Netz.Neuer("46.11.9", new Version(46, 11, 9, 0)));
        }

        [Fact]
        public void Paketsoll_NurZumGemerktenPaket()
        {
            using (new Testregister())
            {
                // Nothing is remembered yet, so no expected hash is given.
                Assert.Equal("", Netz.Paketsoll("File-TorraVo-46.11.9.msi"));
                Netz.Merke(new Netz.Stand { Version = "46.11.9", Msi = "File-TorraVo-46.11.9.msi", Sha256 = SHA }, "neuer");
                Assert.Equal("neuer", Netz.Ergebnis());
                // The file name matches without regard to case, and the hash comes back
                // lower-cased.
                Assert.Equal(SHA.ToLowerInvariant(), Netz.Paketsoll("file-torravo-46.11.9.MSI"));
                Assert.Equal("", Netz.Paketsoll("File-TorraVo-46.11.8.msi"));
                Assert.Equal("", Netz.Paketsoll(""));
                // Bekannt returns the remembered Stand only to a caller with an older version.
                Assert.Equal("46.11.9", Netz.Bekannt(new Version(46, 11, 8)).Version);
                Assert.Null(Netz.Bekannt(new Version(46, 11, 9)));
                // Ohne Fund bleibt der gemerkte Stand, nur das Ergebnis wechselt
                Netz.Merke(null, "unerreichbar");
                Assert.Equal(SHA.ToLowerInvariant(), Netz.Paketsoll("File-TorraVo-46.11.9.msi"));
                // A hash that is not hex is stored, but Paketsoll then gives no expected value.
                Netz.Merke(new Netz.Stand { Version = "46.11.9", Msi = "File-TorraVo-46.11.9.msi", Sha256 = "nicht hex" }, "neuer");
                Assert.Equal("", Netz.Paketsoll("File-TorraVo-46.11.9.msi"));
            }
        }
    }
}
