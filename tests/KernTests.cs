using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace FileTorravo.Tests
{
    /// <summary>Die Befehlszeile.</summary>
    public class AufrufTests
    {
        [Fact]
        public void Lies_OptionenUndGrenzen()
        {
            Aufruf a = Aufruf.Lies(new[] { "-Sprache", "EN", "-skalierung", "1,5", "-zeit", "0", "-diagnose", "d.txt", "datei.exe" });
            Assert.Equal("en", a.Sprache);
            Assert.Equal(1.5, a.Skalierung);
            Assert.Equal(0, a.Zeit);
            Assert.True(a.OhneFenster);
            Assert.Equal("datei.exe", a.Pfad);

            // Außerhalb der Grenzen: Skalierung gekappt oder «nicht angegeben», Stand 0, Zeit bleibt bei der Vorgabe.
            Assert.Equal(Aufruf.GROESSTE_SKALIERUNG, Aufruf.Lies(new[] { "-skalierung", "9" }).Skalierung);
            foreach (string s in new[] { "0", "-2", "abc", "Infinity" })
                Assert.Equal(0, Aufruf.Lies(new[] { "-skalierung", s }).Skalierung);
            Assert.Equal(0, Aufruf.Lies(new[] { "-stand", "8" }).Stand);
            Assert.Equal(Pruefelauf.ZEIT_VORGABE, Aufruf.Lies(new[] { "-zeit", "86401" }).Zeit);
        }

        // Eine Option ohne Wert am Ende wird nicht verbraucht: ohne Pfad fällt sie weg, nach einem Pfad ist sie ein Stück.
        [Fact]
        public void Lies_OptionOhneWertAmEnde()
        {
            Aufruf a = Aufruf.Lies(new[] { "-pruefe" });
            Assert.False(a.OhneFenster);
            Assert.Equal("", a.Pfad);
            a = Aufruf.Lies(new[] { "datei.exe", "-json" });
            Assert.Equal("", a.Json);
            Assert.Equal("datei.exe -json", a.Aufloesen());
        }

        // An Leerzeichen zerteilte Pfade fügt Aufloesen wieder zusammen, bis es den Pfad gibt.
        [Fact]
        public void Aufloesen_FuegtPfadstueckeZusammen()
        {
            string ordner = Path.Combine(Material.Ordner, "mit  zwei leer " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ordner);
            string datei = Path.Combine(ordner, "a b.exe");
            File.WriteAllText(datei, "x");
            string[] stuecke = (datei + "\"").Split(' ');

            Aufruf a = Aufruf.Lies(stuecke);
            Assert.Equal(stuecke[0], a.Pfad);
            Assert.Equal(datei, a.Aufloesen());

            // Was nach dem gefundenen Pfad kommt, wird nicht angehängt.
            a = Aufruf.Lies(new[] { "-pruefe", datei, "rest", "-soll" });
            Assert.Equal("", a.Soll);
            Assert.Equal(datei, a.Aufloesen());
        }

        // -zustand gilt nur für -bild ohne -bericht und nur mit einem der bekannten Werte.
        [Fact]
        public void ZustandGueltig_NurMitBild()
        {
            Assert.True(Aufruf.Lies(new[] { "datei.exe" }).ZustandGueltig());
            Assert.True(Aufruf.Lies(new[] { "-bild", "b.png", "-zustand", "Sperrlage=Gesperrt" }).ZustandGueltig());
            Assert.False(Aufruf.Lies(new[] { "-zustand", "kurzdeutung" }).ZustandGueltig());
            Assert.False(Aufruf.Lies(new[] { "-bild", "b.png", "-bericht", "b.txt", "-zustand", "kurzdeutung" }).ZustandGueltig());
            Assert.False(Aufruf.Lies(new[] { "-bild", "b.png", "-zustand", "sperrlage=vielleicht" }).ZustandGueltig());
        }
    }

    /// <summary>Hash-Beilagen.</summary>
    public class SidecarTests
    {
        private static readonly string H1 = new string('a', 64), H2 = new string('b', 64), M = new string('c', 32);

        /// <summary>Der gefundene Hash, «+» wenn ohne Namen genommen; null ohne Treffer.</summary>
        private static string Lies(string text, bool einzel)
        {
            string h = Sidecar.Lies(Encoding.UTF8.GetBytes(text), "datei.exe", einzel, out string zeile, out bool ohne);
            return h == null ? null : h + (ohne ? "+" : "");
        }

        [Fact]
        public void Lies_FormateUndName()
        {
            // Nur der Hash: gilt nur in einer Einzelbeilage.
            Assert.Equal(H1 + "+", Lies(H1.ToUpperInvariant() + "\r\n", true));
            Assert.Null(Lies(H1 + "\n", false));
            // GNU (auch binär mit *), BSD, Tabelle, Bytepaare; der Name zählt nur mit seinem letzten Pfadteil.
            Assert.Equal(H1, Lies(H2 + "  andere.exe\n" + H1 + " *unter/datei.exe\n", false));
            Assert.Equal(M, Lies("MD5 (andere.exe) = " + H2.Substring(0, 32) + "\nMD5 (datei.exe) = " + M + "\n", false));
            Assert.Equal(H1, Lies("SHA256 " + H1 + " datei.exe", false));
            Assert.Equal(H1 + "+", Lies("aa:" + string.Join(":", Enumerable.Repeat("aa", 31)), true));
            // Keine Verfahrenslänge: kein Hash. Binärinhalt: nichts.
            Assert.Null(Lies(new string('a', 50) + "  datei.exe", false));
            Assert.Null(Lies(H1 + "  datei.exe\0", false));
            // Einzelbeilage mit einer Zeile für eine andere Datei: als einziger Hash genommen.
            Assert.Equal(H2 + "+", Lies(H2 + "  andere.exe", true));
        }

        // Zwei Zeilen für denselben Namen sind mehrdeutig, auch mit gleichem Hash; zwei namenlose Hashes ebenso.
        [Fact]
        public void Lies_MehrdeutigGibtNichts()
        {
            Assert.Null(Lies(H1 + "  datei.exe\n" + H2 + "  datei.exe\n", false));
            Assert.Null(Lies(H1 + "  datei.exe\n" + H1 + "  ./datei.exe\n", true));
            Assert.Null(Lies(H1 + "\n" + H2 + "\n", true));
        }

        private static string Suche(string datei, Dateistand d = null)
        {
            Sidecar.Fund f = Sidecar.Suche(datei, d);
            return f == null ? null : f.Beilage + " " + f.Hex + (f.Einzel ? " einzel" : "") + (f.OhneName ? " ohne Name" : "");
        }

        // Einzelbeilagen vor Sammelbeilagen; eine ohne Treffer zählt nur, wenn keine andere trifft.
        [Fact]
        public void Suche_ReihenfolgeDerBeilagen()
        {
            string ordner = Path.Combine(Material.Ordner, "beilagen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ordner);
            string datei = Path.Combine(ordner, "datei.exe"), summen = Path.Combine(ordner, "SHA256SUMS");
            File.WriteAllText(datei, "inhalt");
            Assert.Null(Suche(datei));

            File.WriteAllText(summen, H2 + "  datei.exe\n");
            File.WriteAllText(datei + ".sha256", H1 + "\n" + M + "\n");
            Assert.Equal("SHA256SUMS " + H2, Suche(datei));
            File.WriteAllText(datei + ".md5", M + "\n");
            Assert.Equal("datei.exe.md5 " + M + " einzel ohne Name", Suche(datei));
            File.Delete(datei + ".md5");
            File.WriteAllText(summen, H2 + "  andere.exe\n");
            Assert.Equal("datei.exe.sha256  einzel", Suche(datei));

            // Die geprüfte Datei ist nie ihre eigene Beilage.
            using (Dateistand d = Dateistand.Oeffne(summen))
                Assert.Null(Suche(summen, d));
        }
    }

    /// <summary>Die Herkunftskennzeichnung (Zone.Identifier).</summary>
    public class HerkunftTests
    {
        private static string Lies(string text)
        {
            Herkunft h = Herkunft.Lies(Encoding.UTF8.GetBytes(text));
            return h.Zone + " " + h.Host + " " + h.Tipp;
        }

        [Fact]
        public void Lies_ZoneUndAdresse()
        {
            // BOM, Kopfzeile, ReferrerUrl: überlesen; nur die erste ZoneId zählt, vom HostUrl Rechner und Pfad.
            Assert.Equal("3 dl.example.com https://dl.example.com/pfad/datei.exe",
                Lies("\uFEFF[ZoneTransfer]\r\nReferrerUrl=https://verweis.example/seite\r\nZoneId=3\r\nHostUrl=https://Dl.Example.com/pfad/datei.exe?k=1\r\nZoneId=1\r\n"));
            // Nur ReferrerUrl, fremdes Schema, keine Zone: keine Adresse.
            Assert.Equal("3  ", Lies("ZoneId=3\nReferrerUrl=https://verweis.example/"));
            Assert.Equal("3  ", Lies("ZoneId=3\nHostUrl=javascript:alert(1)"));
            Assert.Equal(Herkunft.KEINE + "  ", Lies("HostUrl=https://dl.example.com/"));
            Assert.Equal(Herkunft.UNBEKANNT + "  ", Lies("ZoneId=7"));
            Assert.Equal(Herkunft.KEINE + "  ", Lies("ZoneId=3\0"));
            Assert.Equal(200, Herkunft.Lies(Encoding.UTF8.GetBytes("ZoneId=3\nHostUrl=https://a.example/" + new string('x', 300))).Tipp.Length);
            Assert.Equal("Internet", Herkunft.Wort(3));
            Assert.Equal("unbekannt", Herkunft.Wort(Herkunft.UNBEKANNT));
        }

        // Ohne alternative Datenströme (hier) ist eine Datei nicht gekennzeichnet.
        [Fact]
        public void LiesStrom_OhneStromNichtGekennzeichnet()
        {
            Herkunft h = Herkunft.LiesStrom(Material.Datei("signiert.exe"));
            Assert.False(h.Gekennzeichnet);
            Assert.Equal("nicht gekennzeichnet", Herkunft.Wort(h.Zone));
        }
    }

    /// <summary>Ausgabedateien.</summary>
    public class AusgabeTests
    {
        [Fact]
        public void Schreibe_NieUeberschreibenKeinStrom()
        {
            string ziel = Material.Neu(".txt");
            Ausgabe.Schreibe(ziel, "erst");
            Assert.Equal("erst", File.ReadAllText(ziel));
            Assert.Empty(Directory.GetFiles(Material.Ordner, Path.GetFileName(ziel) + ".teil-*"));

            Assert.Throws<IOException>(() => Ausgabe.Schreibe(ziel, "zweit"));
            Assert.Equal("erst", File.ReadAllText(ziel));
            Assert.Throws<IOException>(() => Ausgabe.Schreibe(Material.Ordner, "x"));

            string strom = Material.Neu(".txt") + ":Zone.Identifier";
            Assert.Throws<IOException>(() => Ausgabe.Schreibe(strom, "x"));
            Assert.False(File.Exists(strom));
        }
    }
}
