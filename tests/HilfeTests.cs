/*
 * Tests the help window end to end against a temporary registry. A machine policy sets the
 * licensee, and the main window opens help. The test then reads the license line and the
 * update-search status from all of the window's controls. It clicks the check button, whose
 * background search fails without a network, then switches the search off by policy and reopens
 * help. It copies the support info and checks each line, then builds help windows from parsed
 * command lines for state 7. The finally block waits for the background search, which writes into
 * the test registry, before closing the window.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ZenlaLia;

namespace FileTorravo.Tests
{
    /// <summary>Hilfefenster: Lizenzzeile, Stand der Suche, Support-Info in der Zwischenablage.</summary>
    public class HilfeTests
    {
        [Fact]
        public void Hilfe_LizenzSuchstandUndSupportinfo()
        {
            // The finally block sits inside this using, so the window is closed before the
            // Testregister is disposed.
            using (var r = new Testregister())
            {
                // The licensee is set at machine-policy level; a value the user stores for it is
                // ignored, as NetzTests shows.
                r.Setze(Registry.LocalMachine, Netz.Richtlinie, Netz.LIZENZNEHMER, "Muster AG");
                Fenster f = EinstellungenTests.Hauptfenster(r);
                try
                {
                    f.OeffneHilfe();
                    // Single() fails the test if opening help produced no owned Hilfefenster or
                    // more than one.
                    Hilfefenster h = f.OwnedForms.OfType<Hilfefenster>().Single();
                    Control[] alle = EinstellungenTests.Alle(h).ToArray();
                    Assert.Contains(alle, c => c.Text == "Registriert für: Muster AG");
                    // The window must hold exactly one Hinweis; this same instance is polled after
                    // the click, so its text must update in place.
                    Hinweis stand = alle.OfType<Hinweis>().Single();
                    Assert.Equal("Noch nicht geprüft", stand.Text);

                    // «Jetzt prüfen»: ohne Netz scheitert die Suche, das Fenster zeigt es samt Zeit
                    alle.OfType<Knopf>().Single(k => k.Text == "Jetzt prüfen").PerformClick();
                    // Passing stand.Text as the message shows the last status seen if the wait
                    // runs out.
                    Assert.True(Material.Warte(() => stand.Text == "Updateserver nicht erreichbar", 10), stand.Text);
                    Assert.Contains(alle, c => c.Text.StartsWith("Zuletzt geprüft heute, ", StringComparison.Ordinal));
                    // Netz.Ergebnis stays empty until a search has finished; the finally block
                    // waits for it to become non-empty.
                    Assert.Equal("unerreichbar", Netz.Ergebnis());

                    // Schaltet der Betrieb die Suche ab, sagt die Hilfe beim nächsten Öffnen, von wem
                    r.Setze(Registry.LocalMachine, Netz.Richtlinie, Netz.UPDATE, 0);
                    h.Close();
                    f.OeffneHilfe();
                    // The closed window can still be listed among OwnedForms, so the fresh one is
                    // picked by !IsDisposed.
                    h = f.OwnedForms.OfType<Hilfefenster>().Single(g => !g.IsDisposed);
                    alle = EinstellungenTests.Alle(h).ToArray();
                    // The status reflects the policy value 0 written just before reopening.
                    Assert.Equal("Suche ausgeschaltet – vom Administrator", alle.OfType<Hinweis>().Single().Text);

                    // Support-Info: eine Zeile je Angabe in der Zwischenablage
                    alle.OfType<Knopf>().Single(k => k.Text == "Support-Info kopieren").PerformClick();
                    Assert.Contains(alle, c => c.Text == "Kopiert");
                    string info = Clipboard.GetText();
                    Assert.StartsWith("Version: ", info);
                    // Each expected entry is wrapped in CRLFs so that it must be a whole line, not
                    // part of one; the part in parentheses names the level the value came from.
                    Assert.Contains("\r\nLizenznehmer: Muster AG\r\n", info);
                    Assert.Contains("\r\nSprache: de (gespeichert)\r\n", info);
                    Assert.Contains("\r\nFarbschema: hell (gespeichert)\r\n", info);
                    Assert.Contains("\r\nUpdatePruefung: 0 (Richtlinie)\r\n", info);
                    Assert.Contains("\r\nWeblinks: 1 (Vorgabe)\r\n", info);
                    // The line ending in the last search result must carry the outcome of the
                    // failed check above.
                    Assert.Contains(" · unerreichbar\r\n", info);

                    // Nachgestellter Zustand 7 für Bildschüsse: Lizenznehmer aus dem Aufruf, sonst ein Beispielname
                    string bericht = Path.Combine(Path.GetTempPath(), "nie.txt");
                    // Each case holds the expected licensee first and the arguments after it. The
                    // first case passes -lizenznehmer; the second has none and must show the
                    // example name, although the registry still holds "Muster AG".
                    var faelle = new[]
                    {
                        new[] { "Fabrikam", "-bericht", bericht, "-stand", "7", "-lizenznehmer", "Fabrikam" },
                        new[] { "Contoso GmbH", "-bericht", bericht, "-stand", "7" }
                    };
                    foreach (string[] fall in faelle)
                        using (var h7 = new Hilfefenster(f, Aufruf.Lies(fall.Skip(1).ToArray())))
                        {
                            Control[] z = EinstellungenTests.Alle(h7).ToArray();
                            Assert.Contains(z, c => c.Text == "Registriert für: " + fall[0]);
                            // In state 7 the status is fixed, whatever the real search returned.
                            Assert.Equal("Keine neuere Version", z.OfType<Hinweis>().Single().Text);
                        }
                }
                finally
                {
                    // Die Suche im Hintergrund schreibt ins Testregister: erst ihr Ende abwarten
                    Material.Warte(() => Netz.Ergebnis().Length > 0, 20);
                    f.Close();
                    f.Dispose();
                    // Resets the language to "de" for tests that run later.
                    Sprache.Setze("de");
                }
            }
        }
    }
}
