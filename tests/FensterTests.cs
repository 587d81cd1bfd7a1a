/*
 * Drives the main window through its private fields and protected methods: the report, comparing
 * an expected checksum that is typed, found beside the file or taken from a remembered manifest,
 * drag and drop, copying, cancel and recompute, the certificate dialog and the online revocation
 * check, plus the static rules Sperrfall, Kurzdeutung and Sichtbar. Each window test opens a fresh
 * Testregister with the update search off, starts the window with German arguments through Zeige
 * and waits until hashes and signature are both shown, then sets fields and reads Hinweis kind and
 * text pairs. Summen works out the expected values by itself in MD5, SHA1, SHA256, SHA384, SHA512
 * order, the same indices used for VERFAHREN and hashReihen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ZenlaLia;

namespace FileTorravo.Tests
{
    /// <summary>Die Aufgaben des Hauptfensters: Bericht, Vergleich, Ziehen, Kopieren, Abbrechen, Zertifikat, Sperrstatus.</summary>
    public class FensterTests
    {
        // ---- Aufgaben ----

        [Fact]
        public void BerichtNenntDateiGroessePruefsummenUndSignatur()
        {
            // The report comes from a separate run of the program; a zero exit code and the report
            // file are both required, and the captured output goes into the failure message.
            string datei = Material.Datei("signiert.exe"), bericht = Material.Neu(".txt");
            int code = Material.Starte(out string aus, "-sprache", "de", "-bericht", bericht, datei);
            Assert.True(code == 0 && File.Exists(bericht), "Bericht fehlt: " + aus);
            string text = File.ReadAllText(bericht);
            Assert.Contains("Datei:                  signiert.exe\r\n", text);
            // The size uses German grouping, so 1234567 bytes reads "1.234.567 Byte".
            Assert.Contains("Größe:                  " + new FileInfo(datei).Length.ToString("N0", new CultureInfo("de-DE")) + " Byte", text);
            string[] soll = Summen(datei);
            for (int i = 0; i < soll.Length; i++)
                Assert.Contains((Fenster.VERFAHREN[i] + ":").PadRight(24) + soll[i] + "\r\n", text);
            Assert.Contains("Status:                 Gültig (Valid)", text);
            Assert.Contains("Signierer:              Muster Software GmbH\r\n", text);
        }

        [Fact]
        public void VergleichMitEingabeBeilageUndManifest()
        {
            using (Testregister reg = Register())
            {
                // A folder of its own keeps the sidecar files written below away from other tests.
                string ordner = Eigenordner();
                // eingegeben: Gross- und Kleinschreibung zählt nicht, eine falsche Ziffer schon
                string a = Neu(ordner, "a.bin", "Inhalt A");
                // Index 2 is SHA256.
                string sha = Summen(a)[2];
                using (Fenster f = Zeige(a))
                {
                    Tippe(f, sha.ToLowerInvariant());
                    Assert.Equal(new object[] { 2, "stimmt mit SHA256 überein" }, Vergleich(f));
                    // Anders changes only the first hex digit, so the length still fits SHA256 and
                    // the text must report a mismatch.
                    Tippe(f, Anders(sha));
                    Assert.Equal(new object[] { 4, "stimmt NICHT mit SHA256 überein" }, Vergleich(f));
                }
                // Beilage «DATEI.sha256»: füllt das Feld selbst, ein Treffer heisst nur «gehören zusammen»
                string b = Neu(ordner, "b.bin", "Inhalt B");
                // Sidecar in sha256sum form: lowercase hash, two spaces, file name, named after
                // the file plus ".sha256".
                File.WriteAllText(b + ".sha256", Summen(b)[2].ToLowerInvariant() + "  b.bin\n");
                using (Fenster f = Zeige(b))
                    Assert.Equal(new object[] { 1, "stimmt mit SHA256 überein · aus .sha256-Datei" }, Vergleich(f));
                // gemerktes Manifest: gleicher Dateiname wie das gemerkte Paket (Treffer: BeilageUndManifestJeDateiNeu)
                string c = Neu(ordner, "FileTorravo-9.9.9.msi", "Paket");
                // The remembered package name must equal the checked file's name for the manifest
                // entry to apply; the remembered hash is made wrong on purpose.
                reg.Setze(Registry.CurrentUser, Netz.Schluessel, "UpdateMsi", "FileTorravo-9.9.9.msi");
                reg.Setze(Registry.CurrentUser, Netz.Schluessel, "UpdateSha256", Anders(Summen(c)[2]).ToLowerInvariant());
                using (Fenster f = Zeige(c))
                    Assert.Equal(new object[] { 4, "stimmt NICHT mit SHA256 überein · laut Manifest: kein Original" }, Vergleich(f));
            }
        }

        [Fact]
        public void GezogeneDateiWirdGeprueft()
        {
            using (Register())
            {
                string ordner = Eigenordner();
                // "zweite Datei" is 12 bytes in UTF-8 without BOM, which is the value expected in
                // the size row below.
                string a = Neu(ordner, "a.bin", "erste"), b = Neu(ordner, "zweite.bin", "zweite Datei");
                using (Fenster f = Zeige(a))
                {
                    Tippe(f, Summen(a)[2]);
                    Ziehe(f, b);
                    // Rows 0, 1 and 2 of "alle" hold name, size and path.
                    Assert.Equal("zweite.bin", Feld<List<Reihe>>(f, "alle")[0].Wert);
                    Assert.Equal(b, Feld<List<Reihe>>(f, "alle")[2].Wert);
                    Assert.Equal("12", Feld<List<Reihe>>(f, "alle")[1].Wert);
                    Assert.Equal(Summen(b), Hashes(f));
                    // ein eingegebenes Soll bleibt und gilt jetzt für die neue Datei
                    Assert.Equal(new object[] { 4, "stimmt NICHT mit SHA256 überein" }, Vergleich(f));
                }
            }
        }

        [Fact]
        public void KopiertEinenWertUndAlles()
        {
            using (Register())
            {
                string datei = Material.Datei("signiert.exe");
                using (Fenster f = Zeige(datei))
                {
                    // Rechtsklick zeigt das Menü des Fensters: Mono zeigte sein eigenes Menü (das die
                    // Eigenschaft ContextMenu verbirgt) vor dem ContextMenuStrip
                    Textfeld sha = Feld<Reihe[]>(f, "hashReihen")[2].Feld;
                    // GetField returns null when the private field is missing, and GetValue then
                    // throws, so this line works only on a WinForms that has this field.
                    Assert.Null(typeof(Control).GetField("context_menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sha));
                    Assert.Same(Feld<ContextMenuStrip>(f, "menue"), sha.ContextMenuStrip);
                    // SHA512 steht zweizeilig im Feld, kopiert wird der Wert ohne Umbruch
                    Feld<Reihe[]>(f, "hashReihen")[4].Kopie.PerformClick();
                    Assert.Equal(Summen(datei)[4], Clipboard.GetText());
                    Assert.Equal("Kopiert: SHA512", Feld<string>(f, "meldung"));
                    // A typed SHA256 is entered first so the copied text contains a comparison
                    // line marked as typed.
                    Tippe(f, Summen(datei)[2]);
                    Feld<Knopf>(f, "btnAlles").PerformClick();
                    string alles = Clipboard.GetText();
                    Assert.StartsWith("Datei:                  signiert.exe\r\nPfad:", alles);
                    Assert.Contains("Signierer:              Muster Software GmbH\r\n", alles);
                    Assert.Contains("SHA512:                 " + Summen(datei)[4] + "\r\n", alles);
                    Assert.Contains("Vergleich:              stimmt mit SHA256 überein (eingegeben)\r\n", alles);
                    Assert.Equal("Kopiert: alle Angaben", Feld<string>(f, "meldung"));
                }
            }
        }

        [Fact]
        public void AbbrechenUndNeuBerechnen()
        {
            using (Register())
            {
                // dünn belegte Datei: 32 MB in acht Blöcken, der Abbruch greift nach höchstens einem
                string gross = Path.Combine(Eigenordner(), "gross.bin");
                // SetLength on a new file sets 32L << 20 = 33,554,432 bytes without writing them.
                using (FileStream fs = new FileStream(gross, FileMode.CreateNew)) fs.SetLength(32L << 20);
                using (Fenster f = new Fenster(Aufruf.Lies(new[] { "-sprache", "de", gross })))
                {
                    f.Show();
                    // The click is sent only once the run exists and reports state 1, so it
                    // reaches a computation still in progress.
                    Assert.True(Material.Warte(() => Feld<HashLauf>(f, "lauf") != null && Feld<HashLauf>(f, "lauf").Zustand == 1));
                    Knopf knopf = Feld<Knopf>(f, "btnAbbruch");
                    knopf.PerformClick();
                    Assert.True(Material.Warte(() => Fertig(f)));
                    Assert.Equal("Abgebrochen", Feld<Hinweis>(f, "lblHaupt").Text);
                    Assert.Equal("(abgebrochen)", Feld<Reihe[]>(f, "hashReihen")[2].Fehlt);
                    // After a cancel all five hash values are empty, not partial.
                    Assert.Equal(new[] { "", "", "", "", "" }, Hashes(f));
                    Assert.True(knopf.Enabled);
                    Assert.Equal("Neu berechnen", knopf.Text);
                    // The same button now starts a new run over the whole file.
                    knopf.PerformClick();
                    Assert.True(Material.Warte(() => Fertig(f)), "Neuberechnung endet nicht");
                    Assert.Equal("Fertig", Feld<Hinweis>(f, "lblHaupt").Text);
                    Assert.Equal(Summen(gross), Hashes(f));
                }
            }
        }

        [Fact]
        public void ZertifikatKnopfOeffnetDenDialog()
        {
            using (Register())
            using (Fenster f = Zeige(Material.Datei("signiert.exe")))
            {
                Knopf knopf = Feld<Knopf>(f, "btnZertifikat");
                Assert.True(knopf.Enabled);
                // der Ersatz für cryptui.dll meldet den Aufruf auf der Standardfehlerausgabe
                string zeile = Fehlerausgabe(() => knopf.PerformClick());
                Assert.Contains("CryptUIDlgViewCertificate: Zertifikat \"O=Torravo Test, CN=Muster Software GmbH\", 2 Kettenzertifikate\n", zeile);
                // The button is enabled again after the dialog call returns.
                Assert.True(knopf.Enabled);
            }
        }

        [Fact]
        public void SperrstatusOnlinePruefen()
        {
            // The revocation service lives only inside this block.
            using (Register())
            using (new Sperrlistendienst())
            {
                // gelistet: erst online widerrufen, ohne Netz war die Sperrliste noch unbekannt
                using (Fenster f = Zeige(Material.Datei("gesperrt.exe")))
                {
                    // Before the online check there is no revocation verdict, only the missing
                    // timestamp.
                    Assert.Equal("Gültig signiert von Gesperrte Firma, aber ohne Zeitstempel", Feld<Hinweis>(f, "aussage").Text);
                    Online(f);
                    Assert.Equal("Ungültig: Zertifikat widerrufen", Feld<Hinweis>(f, "aussage").Text);
                    Assert.StartsWith("Zertifikat widerrufen (CERT_E_REVOKED) (online, ", Status(f));
                }
                // der nächste Start liest die abgelegte Sperrliste; nicht gelistet: nicht gesperrt
                using (Fenster f = Zeige(Material.Datei("signiert.exe")))
                {
                    // The second window states in its tooltip that it checked without the network,
                    // using the list stored earlier.
                    Assert.Contains(" · geprüft ohne Netz · Sperrliste vom ", Feld<ToolTip>(f, "tipp").GetToolTip(Feld<Hinweis>(f, "aussage")));
                    Online(f);
                    Assert.StartsWith("Gültig (Valid), nicht gesperrt (online, ", Status(f));
                }
                // The command-line check of the revoked file ends with exit code 1.
                Assert.Equal(1, Material.Starte(out string aus, "-pruefe", Material.Datei("gesperrt.exe")));
            }
        }

        // ---- Regeln, auf denen die Aufgaben stehen ----

        [Fact]
        public void VergleichErkenntSollformenUndLaenge()
        {
            using (Register())
            {
                string datei = Material.Datei("text.txt");
                string[] h = Summen(datei);
                using (Fenster f = Zeige(datei))
                {
                    Reihe[] reihen = Feld<Reihe[]>(f, "hashReihen");
                    // Ausgabe von sha256sum, Verfahrensname davor, Bytepaare mit Doppelpunkt, zweizeilig
                    Tippe(f, h[2].ToLowerInvariant() + "  text.txt");
                    Assert.Equal(new object[] { 2, "stimmt mit SHA256 überein" }, Vergleich(f));
                    Assert.Equal(2, reihen[2].Feld.Zustand);
                    Tippe(f, "SHA-1: " + h[1]);
                    Assert.Equal(new object[] { 2, "stimmt mit SHA1 überein" }, Vergleich(f));
                    // The lookahead puts a colon after every pair except the last: "ABCD" becomes
                    // "AB:CD".
                    Tippe(f, Regex.Replace(h[0], "(..)(?!$)", "$1:"));
                    Assert.Equal(new object[] { 2, "stimmt mit MD5 überein" }, Vergleich(f));
                    // 64 plus 64 characters split by CRLF; joined again they make the 128 of
                    // SHA512.
                    Tippe(f, "\"" + h[4].Substring(0, 64) + "\r\n" + h[4].Substring(64) + "\"");
                    Assert.Equal(new object[] { 2, "stimmt mit SHA512 überein" }, Vergleich(f));
                    Tippe(f, Anders(h[3]));
                    Assert.Equal(new object[] { 4, "stimmt NICHT mit SHA384 überein" }, Vergleich(f));
                    // Only the row of the matching length shows the mismatch state; SHA512's row
                    // stays at 0.
                    Assert.Equal(4, reihen[3].Feld.Zustand);
                    Assert.Equal(0, reihen[4].Feld.Zustand);
                    // unbekannte Länge und Hex mitten in einem Wort zählen nicht
                    foreach (string falsch in new[] { h[2].Substring(1), "x" + h[2] })
                    {
                        Tippe(f, falsch);
                        // The known lengths are the hex sizes of MD5, SHA1, SHA256, SHA384 and
                        // SHA512.
                        Assert.Equal(new object[] { 3, "keine Prüfsumme bekannter Länge (32, 40, 64, 96 oder 128 Hex-Zeichen)" }, Vergleich(f));
                    }
                    // Whitespace alone counts as empty: kind 0, no text.
                    Tippe(f, " ");
                    Assert.Equal(new object[] { 0, "" }, Vergleich(f));
                }
            }
        }

        [Fact]
        public void BeilageUndManifestJeDateiNeu()
        {
            using (Testregister reg = Register())
            {
                string ordner = Eigenordner();
                string a = Neu(ordner, "a.bin", "A"), b = Neu(ordner, "b.msi", "B"), c = Neu(ordner, "c.bin", "C");
                // SHA256SUMS lists wrong hashes for a.bin and b.msi and nothing for c.bin.
                File.WriteAllText(Path.Combine(ordner, "SHA256SUMS"),
                    Anders(Summen(a)[2]) + "  a.bin\n" + Anders(Summen(b)[2]) + "  b.msi\n");
                reg.Setze(Registry.CurrentUser, Netz.Schluessel, "UpdateMsi", "b.msi");
                // The manifest names b.msi with its correct hash.
                reg.Setze(Registry.CurrentUser, Netz.Schluessel, "UpdateSha256", Summen(b)[2]);
                using (Fenster f = Zeige(a))
                {
                    Assert.Equal(new object[] { 4, "stimmt NICHT mit SHA256 überein · aus SHA256SUMS" }, Vergleich(f));
                    Assert.Equal(4, Feld<Reihe[]>(f, "hashReihen")[2].Feld.Zustand);
                    // das Manifest geht der Beilage vor; das Soll der vorigen Datei verschwindet
                    Ziehe(f, b);
                    Assert.Equal(new object[] { 2, "stimmt mit SHA256 überein · laut Manifest: Original von IxreTor" }, Vergleich(f));
                    Ziehe(f, c);
                    // Dragging another file clears the expected value left from the file before.
                    Assert.Equal("", Feld<Textfeld>(f, "txtVergleich").Text);
                    Assert.Equal(new object[] { 1, "SHA256SUMS gefunden, keine Zeile zu c.bin" }, Vergleich(f));
                }
            }
        }

        [Fact]
        public void OhneDateiOrdnerUndMehrereGezogen()
        {
            // No file argument: the window starts empty.
            using (Register())
            using (Fenster f = new Fenster(Aufruf.Lies(new[] { "-sprache", "de" })))
            {
                f.Show();
                Assert.True(Material.Warte(() => Feld<bool>(f, "vorGezeigt")));
                Assert.Equal("Keine Datei angegeben.", Feld<Hinweis>(f, "lblHaupt").Text);
                Assert.Equal("Datei hierher ziehen", Feld<List<Reihe>>(f, "alle")[2].Feld.Platzhalter);
                Assert.False(Feld<Knopf>(f, "btnAlles").Enabled);
                // nur Dateien nimmt das Fenster an
                var text = new DragEventArgs(new DataObject(DataFormats.Text, "x"), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
                Rufe(f, "OnDragEnter", text);
                Assert.Equal(DragDropEffects.None, text.Effect);
                // A folder path fails File.Exists, so Ziehe does not wait and the next line waits
                // itself.
                Ziehe(f, Material.Ordner);
                Assert.True(Material.Warte(() => Feld<bool>(f, "vorGezeigt")));
                Assert.Equal(4, Feld<Hinweis>(f, "lblHaupt").Art);
                Assert.Equal("Das ist ein Ordner, keine Datei.", Feld<Hinweis>(f, "lblHaupt").Text);
                // Only the first of two dropped files is checked, with a notice that several were
                // dropped.
                Ziehe(f, Material.Datei("text.txt"), Material.Datei("roh.exe"));
                Assert.True(Material.Warte(() => Fertig(f)));
                Assert.Equal("text.txt", Feld<List<Reihe>>(f, "alle")[0].Wert);
                Assert.Equal("Mehrere Dateien gezogen · geprüft wird die erste.", Feld<string>(f, "meldung"));
                Assert.True(Feld<Knopf>(f, "btnAlles").Enabled);
            }
        }

        [Fact]
        public void AussageJeSignaturstatus()
        {
            // Each case gives file, expected kind and text; the whole array is compared so a
            // failure shows which file it was.
            var faelle = new[]
            {
                new object[] { "zeit.exe", 2, "Gültig signiert von Muster Software GmbH" },
                new object[] { "signiert.exe", 3, "Gültig signiert von Muster Software GmbH, aber ohne Zeitstempel" },
                new object[] { "veraendert.exe", 4, "Ungültig: Inhalt nach dem Signieren verändert" },
                new object[] { "fremd.exe", 3, "Nicht vertrauenswürdig, angeblich von Angebliche Firma" },
                new object[] { "roh.exe", 5, "Nicht signiert" },
            };
            using (Register())
            using (Fenster f = Zeige(Material.Datei("text.txt")))
                foreach (object[] fall in faelle)
                {
                    // One window serves every case; each drop replaces the file being checked.
                    Ziehe(f, Material.Datei((string)fall[0]));
                    Hinweis aussage = Feld<Hinweis>(f, "aussage");
                    Assert.Equal(fall, new object[] { fall[0], aussage.Art, aussage.Text });
                }
        }

        [Fact]
        public void SperrlageEntscheidetDieDeutung()
        {
            // German is set first because the results below are German texts.
            Sprache.Setze("de");
            // widerrufen zur Signaturzeit wiegt schwerer als heute; erst heute widerrufen heisst «inzwischen»
            Assert.Equal("gesperrt", Fenster.Sperrfall("gesperrt", "gesperrt"));
            Assert.Equal("inzwischen", Fenster.Sperrfall("nein", "gesperrt"));
            Assert.Equal("unbekannt", Fenster.Sperrfall("unbekannt", "unbekannt"));
            Assert.Equal("", Fenster.Sperrfall(null, null));
            // die Sperrlage deutet nur eine gültige Signatur, sonst zählt der Status
            Assert.StartsWith("Zertifikat nach der Signatur widerrufen", Fenster.Kurzdeutung("Valid", "inzwischen"));
            Assert.StartsWith("Gültig: Inhalt unverändert", Fenster.Kurzdeutung("Valid", ""));
            Assert.StartsWith("Inhalt nach dem Signieren verändert", Fenster.Kurzdeutung("HashMismatch", "nein"));
            Assert.Equal("", Fenster.Kurzdeutung("", ""));
        }

        [Fact]
        public void SteuerzeichenWerdenSichtbar()
        {
            // ein Dateiname mit Zeilenumbruch oder Schreibrichtungswechsel darf Bericht und Kopie nicht verstellen
            Assert.Equal("a\\r\\nb\\tc\\u202Eexe.txt", Fenster.Sichtbar("a\r\nb\tc\u202Eexe.txt"));
            Assert.Equal("Prüfung.exe", Fenster.Sichtbar("Prüfung.exe"));
            Assert.Equal("", Fenster.Sichtbar(null));
        }

        // ---- Hilfen ----

        // Eigene Register-Zweige; die Updatesuche bleibt aus, damit kein Fenster ins Netz fragt.
        private static Testregister Register()
        {
            Testregister reg = new Testregister();
            reg.Setze(Registry.CurrentUser, Netz.Schluessel, "UpdatePruefung", 0);
            return reg;
        }

        private static string Eigenordner()
        {
            // A new unique path with an empty extension, created as a folder.
            string o = Material.Neu("");
            Directory.CreateDirectory(o);
            return o;
        }

        private static string Neu(string ordner, string name, string inhalt)
        {
            string p = Path.Combine(ordner, name);
            File.WriteAllText(p, inhalt);
            return p;
        }

        // MD5 … SHA-512 wie das Fenster sie zeigt: Grossbuchstaben ohne Trenner
        private static string[] Summen(string datei)
        {
            // Each algorithm is disposed after its hash, and the file is opened anew for each one
            // because ComputeHash reads the stream to its end.
            HashAlgorithm[] alg = { MD5.Create(), SHA1.Create(), SHA256.Create(), SHA384.Create(), SHA512.Create() };
            string[] s = new string[alg.Length];
            for (int i = 0; i < alg.Length; i++)
                using (alg[i])
                using (FileStream fs = File.OpenRead(datei))
                    s[i] = BitConverter.ToString(alg[i].ComputeHash(fs)).Replace("-", "");
            return s;
        }

        private static string Anders(string hex)
        {
            // A leading '0' becomes '1' and any other digit becomes '0', so the result always
            // differs in exactly one character and keeps its length.
            return (hex[0] == '0' ? "1" : "0") + hex.Substring(1);
        }

        // Sperrstatus online prüfen und auf das Ende warten
        private static void Online(Fenster f)
        {
            Knopf knopf = Feld<Knopf>(f, "btnSperrung");
            Assert.True(knopf.Enabled);
            knopf.PerformClick();
            // The button is disabled while the online check runs and enabled again when the text
            // below reports it done.
            Assert.False(knopf.Enabled);
            Assert.True(Material.Warte(() => Feld<Label>(f, "lblUnter").Text == "Sperrstatus online geprüft"));
            Assert.True(knopf.Enabled);
        }

        private static string Status(Fenster f)
        {
            // Find returns null when no row is titled "Status", and reading Wert then throws.
            return Feld<List<Reihe>>(f, "alle").Find(r => r.Titel == "Status").Wert;
        }

        /// <summary>Öffnet das Hauptfenster wie Programm.Main (echter Aufruf, deutsch) und wartet auf Prüfsummen und Signatur.</summary>
        private static Fenster Zeige(string datei)
        {
            Fenster f = new Fenster(Aufruf.Lies(new[] { "-sprache", "de", datei }));
            f.Show();
            Assert.True(Material.Warte(() => Fertig(f)), "Prüfung endet nicht");
            return f;
        }

        private static bool Fertig(Fenster f)
        {
            // Both flags are needed because hashes and signature finish on their own.
            return Feld<bool>(f, "hashGezeigt") && Feld<bool>(f, "sigDa");
        }

        private static T Feld<T>(Fenster f, string name)
        {
            // Fields are found by name at run time, so renaming a private field in Fenster breaks
            // these tests only when they run: GetField returns null and the call throws.
            return (T)typeof(Fenster).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
        }

        private static void Rufe(Fenster f, string methode, params object[] args)
        {
            // The method is looked up on Form, but Invoke still dispatches virtually, so Fenster's
            // override of the drag handler runs.
            typeof(Form).GetMethod(methode, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, args);
        }

        private static void Ziehe(Fenster f, params string[] dateien)
        {
            var daten = new DataObject(DataFormats.FileDrop, dateien);
            Rufe(f, "OnDragDrop", new DragEventArgs(daten, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            // The wait runs only when the first path is an existing file; for a folder no check
            // starts.
            if (File.Exists(dateien[0])) Assert.True(Material.Warte(() => Fertig(f)), "Prüfung endet nicht");
        }

        private static string[] Hashes(Fenster f)
        {
            Reihe[] r = Feld<Reihe[]>(f, "hashReihen");
            return Array.ConvertAll(r, x => x.Wert);
        }

        private static void Tippe(Fenster f, string text)
        {
            // Setting Text directly raises the same change handling as typing.
            Feld<Textfeld>(f, "txtVergleich").Text = text;
        }

        private static object[] Vergleich(Fenster f)
        {
            Hinweis h = Feld<Hinweis>(f, "vergleich");
            return new object[] { h.Art, h.Text };
        }

        /// <summary>
        /// These P/Invoke calls go to the C library and work only on Unix-like systems.
        /// </summary>
        [DllImport("libc")] private static extern int dup(int fd);
        [DllImport("libc")] private static extern int dup2(int alt, int neu);
        [DllImport("libc")] private static extern int close(int fd);

        // Was während der Handlung auf die Standardfehlerausgabe (fd 2) des Testprozesses geht.
        private static string Fehlerausgabe(Action handlung)
        {
            string datei = Material.Neu(".err");
            // dup keeps a copy of the real standard error so it can be restored.
            int gerettet = dup(2);
            using (FileStream fs = new FileStream(datei, FileMode.CreateNew))
            {
                // On Unix the file handle is its descriptor, so dup2 makes descriptor 2 write into
                // the file.
                dup2((int)fs.SafeFileHandle.DangerousGetHandle(), 2);
                try { handlung(); }
                finally { dup2(gerettet, 2); close(gerettet); }
            }
            // The file is read only after the using block closed it, so every write has reached
            // it.
            return File.ReadAllText(datei);
        }
    }
}
