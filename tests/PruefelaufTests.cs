/*
 * Runs the checker without a window, either as a separate process through Material.Starte or in
 * process through Pruefelauf.Lauf and Pruefelauf.Urteil, and checks exit codes 0, 1 and 2 and the
 * JSON report. Json turns a report into a lookup by dotted path. Pruefe appends "-json" with a
 * fresh target to the arguments and returns that lookup. Stand builds a check state by hand so
 * Urteil can be fed each combination directly, and the Urteil helper folds code and reasons into
 * one "code:reason,reason" string per assertion.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using Xunit;

namespace FileTorravo.Tests
{
    /// <summary>Läufe ohne Fenster, Aufnahme- und Berichtslauf, das Urteil.</summary>
    public class PruefelaufTests
    {
        /// <summary>JSON-Felder nach Pfad («datei.sha256»), Listen mit Kommas.</summary>
        private static Func<string, object> Json(string datei)
        {
            // JavaScriptSerializer yields string-keyed dictionaries for objects and object[] for
            // arrays.
            object o = new JavaScriptSerializer().DeserializeObject(File.ReadAllText(datei));
            return pfad =>
            {
                object x = o;
                // Each dot-separated segment indexes one level deeper; a key that is absent throws
                // KeyNotFoundException.
                foreach (string t in pfad.Split('.')) x = ((IDictionary<string, object>)x)[t];
                // Arrays are joined with commas, so a reason list compares as
                // "soll,signierer,fingerabdruck" and an empty list as "".
                return x is object[] l ? string.Join(",", l) : x;
            };
        }

        /// <summary>Startet «-pruefe … -json», erwartet den Code und gibt das JSON.</summary>
        private static Func<string, object> Pruefe(int code, params string[] args)
        {
            string json = Material.Neu(".json");
            // Only the exit code is checked; the console output in aus is ignored.
            Assert.Equal(code, Material.Starte(out string aus, args.Concat(new[] { "-json", json }).ToArray()));
            return Json(json);
        }

        /// <summary>
        /// BitConverter gives "AB-01"; dropping the dashes and lowering yields "ab01".
        /// </summary>
        private static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", "").ToLowerInvariant(); }

        /// <summary>SHA-1-Fingerabdruck eines PEM-Zertifikats aus dem Material.</summary>
        internal static string Fingerabdruck(string pem)
        {
            // Skips the PEM armor lines, joins the Base64 body and hashes the decoded certificate
            // bytes with SHA-1, giving 40 lower-case hex digits.
            string[] z = File.ReadAllLines(Material.Datei(pem)).Where(s => !s.StartsWith("-----")).ToArray();
            using (SHA1 h = SHA1.Create()) return Hex(h.ComputeHash(Convert.FromBase64String(string.Join("", z))));
        }

        // Aufgabe 11: -pruefe mit Soll, Signierer, Fingerabdruck, JSON und Zeitgrenze; Codes 0, 1, 2.
        [Fact]
        public void Pruefe_ExitcodesUndJson()
        {
            string datei = Material.Datei("signiert.exe");
            string soll;
            // The expected SHA-256 is computed independently; passing it upper-case below shows
            // that -soll ignores case.
            using (SHA256 h = SHA256.Create()) soll = Hex(h.ComputeHash(File.ReadAllBytes(datei)));
            string fp = Fingerabdruck("cdp.pem");

            var o = Pruefe(0, "-pruefe", datei, "-soll", soll.ToUpperInvariant(), "-signierer", "Muster Software GmbH", "-fingerabdruck", fp);
            Assert.Equal("geprueft", o("ergebnis"));
            Assert.Equal(soll, o("datei.sha256"));
            // JavaScriptSerializer reads small integers as int, hence the cast of the file length.
            Assert.Equal((int)new FileInfo(datei).Length, o("datei.groesse"));
            Assert.Equal("Valid", o("signatur.status"));
            Assert.Equal(fp, o("signatur.fingerabdruck_sha1"));
            Assert.Equal("stimmt", o("vergleich.ergebnis"));
            Assert.Equal(0, o("urteil.exitcode"));
            Assert.Equal("", o("urteil.gruende"));

            // All three expectations are wrong, giving code 1 with the reasons in this fixed
            // order.
            o = Pruefe(1, "-pruefe", datei, "-soll", new string('0', 64), "-signierer", "Andere Firma", "-fingerabdruck", new string('a', 40));
            Assert.Equal("soll,signierer,fingerabdruck", o("urteil.gruende"));
            Assert.Equal("abweichung", o("vergleich.ergebnis"));

            // A time limit of 0 ends the run on time: result "zeit", code 2.
            o = Pruefe(2, "-pruefe", datei, "-zeit", "0");
            Assert.Equal("zeit", o("ergebnis"));
            Assert.Equal("zeit", o("urteil.gruende"));
        }

        // Aufgabe 12: -diagnose schreibt die Supportangaben und überschreibt keine vorhandene Datei.
        [Fact]
        public void Diagnose_SchreibtUndVerweigertVorhandene()
        {
            string ziel = Material.Neu(".txt");
            Assert.Equal(0, Material.Starte(out string aus, "-diagnose", ziel));
            string text = File.ReadAllText(ziel);
            Assert.Contains("Version: ", text);
            Assert.Contains("Signatur: ", text);

            // A second run with the same target fails with 2 and leaves the first file's text
            // untouched.
            Assert.Equal(2, Material.Starte(out aus, "-diagnose", ziel));
            Assert.Equal(text, File.ReadAllText(ziel));
        }

        // Aufgabe 13: ein Aufnahme- und Berichtslauf schreibt PNG und Bericht; -zustand neben -bericht ist Code 2.
        [Fact]
        public void BildUndBericht_SchreibenDateien()
        {
            string datei = Material.Datei("signiert.exe");
            string png = Material.Neu(".png"), txt = Material.Neu(".txt");
            Assert.Equal(0, Material.Starte(out string aus, "-bild", png, "-bericht", txt, "-farbschema", "hell", datei));

            byte[] roh = File.ReadAllBytes(png);
            // The first eight bytes must be the standard PNG signature.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, roh.Take(8).ToArray());
            using (var bild = new Bitmap(new MemoryStream(roh)))
            {
                Assert.InRange(bild.Width, 600, 1600);
                Assert.InRange(bild.Height, 400, 1200);
                // Früher kamen Teile des Fensters schwarz heraus: das helle Fenster darf kaum Schwarz haben.
                int schwarz = 0, alle = 0;
                // Every fourth pixel in each direction is sampled; a sample counts as black when
                // R+G+B < 60. An 800×600 image gives 200×150 = 30000 samples, so at most 599 may
                // be black.
                for (int y = 0; y < bild.Height; y += 4)
                    for (int x = 0; x < bild.Width; x += 4, alle++)
                    {
                        Color c = bild.GetPixel(x, y);
                        if (c.R + c.G + c.B < 60) schwarz++;
                    }
                Assert.True(schwarz < alle / 50, "schwarz: " + schwarz + " von " + alle);
            }

            string bericht = File.ReadAllText(txt);
            Assert.Contains("signiert.exe", bericht);
            Assert.Contains("Muster Software GmbH", bericht);
            // The report shows the SHA-256 in upper case, so the computed hex is raised before
            // searching.
            using (SHA256 h = SHA256.Create())
                Assert.Contains(Hex(h.ComputeHash(File.ReadAllBytes(datei))).ToUpperInvariant(), bericht);

            string nie = Material.Neu(".txt");
            // -zustand beside -bericht is invalid (see ZustandGueltig), so the run ends with 2
            // before writing any report.
            Assert.Equal(2, Material.Starte(out aus, "-bericht", nie, "-zustand", "kurzdeutung", datei));
            Assert.False(File.Exists(nie));
        }

        // Der Prüflauf im Prozess: fehlende Datei und Ordner sind Code 2; eine vorhandene JSON-Datei hebt auf 2 und bleibt.
        [Fact]
        public void Lauf_DateifehlerUndVorhandeneAusgabe()
        {
            string json = Material.Neu(".json");
            // Material.Neu yields a path with no file behind it, so the check fails with reason
            // "datei", and the JSON is still written.
            Assert.Equal(2, Pruefelauf.Lauf(Aufruf.Lies(new[] { "-pruefe", Material.Neu(".exe"), "-json", json })));
            var o = Json(json);
            Assert.Equal("fehler", o("ergebnis"));
            // The size is null in the JSON when the file could not be read.
            Assert.Null(o("datei.groesse"));
            Assert.Equal("datei", o("urteil.gruende"));

            Assert.Equal(2, Pruefelauf.Lauf(Aufruf.Lies(new[] { "-pruefe", Material.Ordner })));

            // With an existing JSON target the run refuses to overwrite it and ends with 2,
            // although the checked file itself passes.
            File.WriteAllText(json, "alt");
            Assert.Equal(2, Pruefelauf.Lauf(Aufruf.Lies(new[] { "-pruefe", Material.Datei("signiert.exe"), "-json", json })));
            Assert.Equal("alt", File.ReadAllText(json));
        }

        /// <summary>
        /// By default the signature is embedded, and neither the current nor the present-day
        /// revocation state is "gesperrt".
        /// </summary>
        private static Pruefelauf.Stand Stand(string status, bool eingebettet = true, string sperr = "nein", string heute = "nein")
        {
            var s = new Pruefelauf.Stand();
            // Each slot is one digit repeated, with hex lengths 32, 40, 64, 96 and 128, so a
            // -soll's length picks exactly one slot.
            s.Hashes = new[] { new string('1', 32), new string('2', 40), new string('3', 64), new string('4', 96), new string('5', 128) };
            s.Sig = new Signatur { Eingebettet = eingebettet };
            s.Vt = new Vertrauen { Status = status, Signierer = "Muster Software GmbH", Fingerabdruck = "AB12CD34AB12CD34AB12CD34AB12CD34AB12CD34", Sperrlage = sperr, SperrlageHeute = heute };
            return s;
        }

        /// <summary>Urteil als «Code:Grund,Grund».</summary>
        private static string Urteil(Pruefelauf.Stand s, bool zeit, params string[] args)
        {
            // The reasons come back in the order Urteil appends them.
            int code = Pruefelauf.Urteil(Aufruf.Lies(args), s, zeit, out List<string> g);
            return code + ":" + string.Join(",", g);
        }

        // Reihenfolge: zeit vor datei vor soll-form vor soll-nicht-berechnet; ein Soll in anderer Schreibweise stimmt.
        [Fact]
        public void Urteil_ReihenfolgeDerGruende()
        {
            var s = Stand("Valid");
            s.Fehler = "Datei nicht gefunden.";
            // "zeit" wins over the file error and the malformed -soll.
            Assert.Equal("2:zeit", Urteil(s, true, "-soll", "xyz"));
            Assert.Equal("2:datei", Urteil(s, false, "-soll", "xyz"));

            s = Stand("Valid");
            // Without hashes, a malformed -soll reports soll-form; a well-formed one reports
            // soll-nicht-berechnet, and the wrong -signierer is not listed with it.
            s.Hashes = null;
            Assert.Equal("2:soll-form", Urteil(s, false, "-soll", "123"));
            Assert.Equal("2:soll-nicht-berechnet", Urteil(s, false, "-soll", new string('3', 64), "-signierer", "Falsch"));

            // Twenty colon-joined "22" pairs become forty '2's, the SHA-1 slot's exact content, so
            // the result is "0:".
            s = Stand("Valid");
            // Die Länge wählt das Verfahren (40 = SHA-1); Trennzeichen zählen nicht.
            Assert.Equal("0:", Urteil(s, false, "-soll", string.Join(":", Enumerable.Repeat("22", 20))));
            // Sixty-four '2's select the SHA-256 slot, which holds '3's, so the result is a
            // mismatch.
            Assert.Equal("1:soll", Urteil(s, false, "-soll", new string('2', 64)));
            // A state with hashes but no signature or trust data counts as a file error.
            Assert.Equal("2:datei", Urteil(new Pruefelauf.Stand { Hashes = s.Hashes }, false));
        }

        // Widerruf, inzwischen widerrufen, ungültige Kette: Signierer und Fingerabdruck zählen nur bei gültiger Kette.
        [Fact]
        public void Urteil_SignaturUndSperrlage()
        {
            // The expected signer and fingerprint differ in case and spacing and still match; the
            // fingerprint also carries spaces between pairs.
            string[] erwartet = { "-signierer", " muster software gmbh ", "-fingerabdruck", "ab 12 cd 34 ab 12 cd 34 ab 12 cd 34 ab 12 cd 34 ab 12 cd 34" };
            Assert.Equal("0:", Urteil(Stand("Valid"), false, erwartet));
            // A revoked certificate makes the matching signer and fingerprint count as failures as
            // well; a certificate revoked only since ("heute") reports just "inzwischen".
            Assert.Equal("1:widerruf,signierer,fingerabdruck", Urteil(Stand("Valid", true, "gesperrt"), false, erwartet));
            Assert.Equal("1:inzwischen", Urteil(Stand("Valid", true, "nein", "gesperrt"), false, erwartet));
            Assert.Equal("1:signatur,signierer,fingerabdruck", Urteil(Stand("HashMismatch"), false, erwartet));
            // Eine unsignierte Datei ohne Erwartung an die Signatur besteht, mit erwartetem Signierer nicht.
            Assert.Equal("0:", Urteil(Stand("NotSigned", false), false));
            Assert.Equal("1:signierer", Urteil(Stand("NotSigned", false), false, "-signierer", "Muster Software GmbH"));
            // A non-hex fingerprint expectation never matches, even on a valid signature.
            Assert.Equal("1:fingerabdruck", Urteil(Stand("Valid"), false, "-fingerabdruck", "kein-hex"));

            var s = Stand("Valid");
            // A trust error about the path no longer leading to the opened file is a file error
            // with code 2.
            s.Vt.Fehler = "Der Pfad führt nicht mehr zur geöffneten Datei";
            Assert.Equal("2:datei", Urteil(s, false));
        }
    }
}
