/*
 * Checks the signature and trust layers on prepared sample files from Material. SigLeser parses
 * embedded signatures, including nested ones and timestamps, and Waehle picks one by fingerprint.
 * Pruefer.Pruefe runs the trust check and reports status, code, chain and revocation state.
 * HashLauf computes digests in a background run whose Zustand moves to 2 or higher when done, 3 on
 * cancel and 4 on error. Dateistand holds an opened file; passing it to SigLeser.Lies or
 * Pruefer.Pruefe makes them read through the held file, so a file swapped in under the same path
 * is refused.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace FileTorravo.Tests
{
    /// <summary>Signaturblöcke lesen und wählen.</summary>
    public class SigLeserTests
    {
        [Fact]
        public void Lies_GeschachtelteSignaturenUndWaehle()
        {
            // Both helper fingerprints are lower case; the comparisons below ignore case.
            string muster = PruefelaufTests.Fingerabdruck("cdp.pem"), beispiel = PruefelaufTests.Fingerabdruck("ohne.pem");
            Signatur s = SigLeser.Lies(Material.Datei("doppelt.exe"));
            Assert.Equal("", s.Fehler);
            // Außen SHA-1, geschachtelt SHA-256: geliefert wird die geschachtelte, beide stehen in Alle.
            Assert.Equal(2, s.Anzahl);
            // s is the nested signature and is Alle[1]; Alle[0] is the outer one.
            Assert.Equal("Muster Software GmbH", s.Signierer);
            Assert.Equal("sha256", s.Verfahren);
            Assert.Same(s, s.Alle[1]);
            Assert.Equal("Beispiel Entwickler", s.Alle[0].Signierer);
            Assert.Equal("sha1", s.Alle[0].Verfahren);
            Assert.Equal(muster, s.Fingerabdruck, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(beispiel, s.Alle[0].Fingerabdruck, StringComparer.OrdinalIgnoreCase);

            // Der Index ist nur eine Abkürzung; entscheidend ist der Fingerabdruck.
            Assert.Same(s.Alle[1], SigLeser.Waehle(s, 0, muster));
            // The fingerprint decides: index 0 with the outer fingerprint still returns Alle[0],
            // index 5 is out of range yet finds it, and an empty or unknown fingerprint gives null
            // even with the valid index 1.
            Assert.Same(s.Alle[0], SigLeser.Waehle(s, 0, beispiel.ToUpperInvariant()));
            Assert.Same(s.Alle[0], SigLeser.Waehle(s, 5, beispiel));
            Assert.Null(SigLeser.Waehle(s, 1, ""));
            Assert.Null(SigLeser.Waehle(s, 1, new string('0', 40)));
        }

        [Fact]
        public void Lies_ZeitstempelUndUnsigniert()
        {
            Signatur z = SigLeser.Lies(Material.Datei("zeit.exe"));
            // zeit.exe carries an RFC 3161 timestamp whose time must lie between the sample's
            // creation and now.
            Assert.True(z.HatZeit);
            Assert.Equal("RFC 3161", z.ZeitArt);
            Assert.Equal("Torravo Test TSA", z.Zeitstempelstelle);
            // material.sh stempelt mit der Uhrzeit beim Erzeugen.
            Assert.InRange(z.Zeit, File.GetLastWriteTimeUtc(Material.Datei("tsa.pem")).AddMinutes(-5), DateTime.UtcNow.AddMinutes(1));

            Signatur s = SigLeser.Lies(Material.Datei("signiert.exe"));
            Assert.True(s.Eingebettet);
            Assert.False(s.HatZeit);
            Assert.Equal(1, s.Anzahl);

            Signatur r = SigLeser.Lies(Material.Datei("roh.exe"));
            // An unsigned file is not an error: Eingebettet is false and Fehler stays empty; only
            // an unreadable path sets Fehler.
            Assert.False(r.Eingebettet);
            Assert.Equal("", r.Fehler);
            Assert.NotEqual("", SigLeser.Lies(Material.Neu(".exe")).Fehler);
        }
    }

    /// <summary>Die Vertrauensprüfung über echte Dateien.</summary>
    public class PrueferTests
    {
        /// <summary>
        /// Catalog size limit passed to every Pruefe call; the last status case lowers it to 100.
        /// </summary>
        private const long GRENZE = 536870912L;

        [Fact]
        public void Pruefe_GueltigeSignaturen()
        {
            Vertrauen v = Pruefer.Pruefe(Material.Datei("signiert.exe"), GRENZE);
            // Fehler reports whether the check could run at all; Status and Code carry its
            // outcome.
            Assert.Equal("", v.Fehler);
            Assert.Equal("Valid", v.Status);
            Assert.Equal(0, v.Code);
            Assert.Equal("eingebettet", v.Art);
            Assert.Equal("Muster Software GmbH", v.Signierer);
            Assert.Equal(PruefelaufTests.Fingerabdruck("cdp.pem").ToUpperInvariant(), v.Fingerabdruck);
            // The chain holds two certificates; signiert.exe is "ev", signiert_ohne.exe is "ov".
            Assert.Equal(2, v.Kette.Length);
            Assert.Equal("ev", v.Zertifikatsart);
            // Sperrlistenpunkt ohne Zwischenspeicher: unbekannt; ganz ohne Sperrquelle: nicht prüfbar.
            Assert.Equal("unbekannt", v.Sperrlage);
            // Both revocation fields read "unbekannt" here; signiert_ohne.exe below has no
            // revocation source at all.
            Assert.Equal("unbekannt", v.SperrlageHeute);

            v = Pruefer.Pruefe(Material.Datei("signiert_ohne.exe"), GRENZE);
            Assert.Equal("Valid", v.Status);
            Assert.Equal("Beispiel Entwickler", v.Signierer);
            Assert.Equal("ov", v.Zertifikatsart);
            Assert.Equal("nichtpruefbar", v.Sperrlage);

            v = Pruefer.Pruefe(Material.Datei("zeit.exe"), GRENZE);
            Assert.Equal("Valid", v.Status);
            Assert.True(v.HatZeit);
        }

        private static string Status(Vertrauen v)
        {
            // Renders one line per result: status, code as eight upper-case hex digits, a marker
            // when the catalog was skipped, and the signer in guillemets.
            return v.Status + " " + v.Code.ToString("X8") + (v.KatalogUebersprungen ? " ohne Katalog" : "") + " «" + v.Signierer + "»";
        }

        [Fact]
        public void Pruefe_StatusOhneGueltigeSignatur()
        {
            Assert.Equal("NotSigned 800B0100 «»", Status(Pruefer.Pruefe(Material.Datei("roh.exe"), GRENZE)));
            // A text file without any signature format gives UnknownError, not NotSigned.
            Assert.Equal("UnknownError 800B0003 «»", Status(Pruefer.Pruefe(Material.Datei("text.txt"), GRENZE)));
            Assert.Equal("HashMismatch 80096010 «»", Status(Pruefer.Pruefe(Material.Datei("veraendert.exe"), GRENZE)));
            // Unbekannte Wurzel (CERT_E_CHAINING) ist wie bei Get-AuthenticodeSignature kein eigener Status.
            Assert.Equal("UnknownError 800B010A «»", Status(Pruefer.Pruefe(Material.Datei("fremd.exe"), GRENZE)));
            // Über der Katalog-Grenze wird kein Katalog gesucht.
            Assert.Equal("NotSigned 800B0100 ohne Katalog «»", Status(Pruefer.Pruefe(Material.Datei("roh.exe"), 100)));
            // A missing file sets Fehler instead of yielding a status.
            Assert.NotEqual("", Pruefer.Pruefe(Material.Neu(".exe"), GRENZE).Fehler);
        }
    }

    /// <summary>Die Prüfsummen.</summary>
    public class HashLaufTests
    {
        private static HashLauf Rechne(string pfad, string[] verfahren)
        {
            var l = new HashLauf(pfad, verfahren);
            l.Start();
            // SpinUntil waits up to 20000 ms for Zustand 2 or higher, the finished states.
            Assert.True(SpinWait.SpinUntil(() => l.Zustand >= 2, 20000));
            return l;
        }

        [Fact]
        public void Rechne_BekannteWerte()
        {
            string abc = Material.Neu(".txt"), leer = Material.Neu(".txt");
            File.WriteAllText(abc, "abc");
            File.WriteAllBytes(leer, new byte[0]);

            // The five expected digests follow Fenster.VERFAHREN order as upper-case hex of
            // lengths 32, 40, 64, 96 and 128.
            HashLauf l = Rechne(abc, Fenster.VERFAHREN);
            Assert.Equal(new[]
            {
                "900150983CD24FB0D6963F7D28E17F72",
                "A9993E364706816ABA3E25717850C26C9CD0D89D",
                "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD",
                "CB00753F45A35E8BB5A03D699AC65007272C32AB0EDED1631A8B605A43FF5BED8086072BA1E7CC2358BAECA134C825A7",
                "DDAF35A193617ABACC417349AE20413112E6FA4E89A97EA20A9EEEE64B55D39A2192992A274FC1A836BA3C23A3FEEBBD454D4423643CE80E2A9AC94FA54CA49F"
            }, l.Ergebnis);
            // The file did not change while it was being read.
            Assert.False(l.Veraendert);

            // An unknown algorithm name leaves null in its slot with a note in Hinweis, while the
            // known one is still computed.
            l = Rechne(leer, new[] { "SHA256", "GOST" });
            Assert.Equal("E3B0C44298FC1C149AFBF4C8996FB92427AE41E4649B934CA495991B7852B855", l.Ergebnis[0]);
            Assert.Null(l.Ergebnis[1]);
            Assert.Equal("unbekanntes Verfahren", l.Hinweis[1]);

            // A missing file ends in Zustand 4 with a message in Fehler.
            l = Rechne(Material.Neu(".txt"), Fenster.VERFAHREN);
            Assert.Equal(4, l.Zustand);
            Assert.NotEqual("", l.Fehler);
        }

        // Abbruch vor dem Start und mitten im Lesen: Zustand 3, kein Ergebnis.
        [Fact]
        public void Abbrechen_VorUndWaehrendDesLaufs()
        {
            string gross = Material.Neu(".bin");
            try
            {
                // 1 << 30 bytes make the file large enough that cancelling mid-read is reachable.
                using (var fs = new FileStream(gross, FileMode.CreateNew)) fs.SetLength(1L << 30);

                var l = new HashLauf(gross, Fenster.VERFAHREN);
                l.Abbrechen();
                l.Start();
                // No wait is needed: a run cancelled before Start is already in state 3 with
                // nothing read.
                Assert.Equal(3, l.Zustand);
                Assert.Equal(0, l.Gelesen);

                l = new HashLauf(gross, Fenster.VERFAHREN);
                l.Start();
                // Waits until reading has begun, or until the run has ended anyway.
                Assert.True(SpinWait.SpinUntil(() => l.Gelesen > 0 || l.Zustand >= 2, 20000));
                l.Abbrechen();
                Assert.True(SpinWait.SpinUntil(() => l.Zustand >= 2, 20000));
                Assert.Equal(3, l.Zustand);
                Assert.Null(l.Ergebnis);
                // Gelesen strictly between 1 and Gesamt − 1 shows the run stopped partway through
                // the file.
                Assert.InRange(l.Gelesen, 1, l.Gesamt - 1);
            }
            finally { File.Delete(gross); }
        }
    }

    /// <summary>Der gehaltene Dateistand.</summary>
    public class DateistandTests
    {
        [Fact]
        public void Derselbe_ErsetzteDateiIstEineAndere()
        {
            string pfad = Material.Neu(".exe"), andere = Material.Neu(".exe");
            File.Copy(Material.Datei("signiert.exe"), pfad);
            File.Copy(pfad, andere);
            using (Dateistand d = Dateistand.Oeffne(pfad))
            {
                Assert.Equal("", d.Fehler);
                Assert.True(d.Fest);
                Assert.True(d.Derselbe(pfad));
                // Derselbe tests file identity, not content: a byte-identical copy is another
                // file.
                Assert.False(d.Derselbe(andere));
                Assert.False(d.Veraendert(out bool weg, out long laenge));

                // Gleicher Inhalt unter gleichem Pfad, aber eine andere Datei.
                File.Delete(pfad);
                // The path now leads to the copy, so the held file is gone from it and Veraendert
                // reports weg.
                File.Move(andere, pfad);
                Assert.False(d.Derselbe(pfad));
                Assert.True(d.Veraendert(out weg, out laenge));
                Assert.True(weg);
                // Neu cannot renew the held state after the swap and throws IOException.
                Assert.Throws<IOException>(() => d.Neu(false));
                // Wer über den Stand liest, bekommt keine Angaben der neuen Datei.
                Assert.NotEqual("", SigLeser.Lies(pfad, d).Fehler);
                // Reading through d refuses the new file instead of reporting its data.
                Assert.NotEqual("", Pruefer.Pruefe(pfad, 536870912L, d).Fehler);
            }
        }

        // Mono kennt keine Freigabesperren: Fest ist hier immer wahr, Veraendert wird trotzdem gerechnet.
        [Fact]
        public void Veraendert_NachLaengeUndSchreibzeit()
        {
            string pfad = Material.Neu(".txt");
            File.WriteAllText(pfad, "abc");
            using (Dateistand d = Dateistand.Oeffne(pfad))
            {
                Assert.False(d.Veraendert(out bool weg, out long laenge));
                // laenge is the current length: 3 for "abc".
                Assert.Equal(3, laenge);

                File.SetLastWriteTimeUtc(pfad, DateTime.UtcNow.AddHours(-1));
                // Changing only the last-write time already counts as a change; the length stays
                // 3.
                Assert.True(d.Veraendert(out weg, out laenge));
                Assert.Equal(3, laenge);

                // The writer shares read, write and delete so that it can open while d holds the
                // file.
                using (var schreiber = new FileStream(pfad, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                    schreiber.Write(new byte[] { 1, 2 }, 0, 2);
                Assert.True(d.Veraendert(out weg, out laenge));
                Assert.False(weg);
                Assert.Equal(5, laenge);
            }

            // Oeffne on a missing path returns a state with Fehler set rather than throwing; Neu
            // on it throws.
            Dateistand fehlt = Dateistand.Oeffne(Material.Neu(".txt"));
            Assert.NotEqual("", fehlt.Fehler);
            Assert.Throws<IOException>(() => fehlt.Neu(true));
        }
    }
}
