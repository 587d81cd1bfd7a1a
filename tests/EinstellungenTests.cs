/*
 * Checks that the settings dialog stores language, theme and the daily update search and applies
 * each change at once to windows already open, that administrator policy values beat stored ones
 * and lock the controls, and the language rules: which source wins, text fallback, prefix
 * translation, number formats and the completeness of the translation table. Alle walks the
 * control tree, Hauptfenster builds a German, light window in a test registry, and Schliesse tears
 * it down. Sprache is static state shared by every test, so each test that changes it sets German
 * again before it returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ZenlaLia;

namespace FileTorravo.Tests
{
    /// <summary>Einstellungen: Sprache, Design und tägliche Suche werden gespeichert und gelten sofort; Sprachregeln.</summary>
    public class EinstellungenTests
    {
        /// <summary>
        /// The update value name: Netz.Erlaubt and Netz.Ebene take it, and the policy test also
        /// writes it as a registry value under Netz.Schluessel.
        /// </summary>
        private const string U = Netz.UPDATE;

        /// <summary>Alle Steuerelemente unter c, auch verschachtelte.</summary>
        internal static IEnumerable<Control> Alle(Control c)
        {
            // Depth-first and lazy: each child is yielded before its own descendants, so the walk
            // covers any depth of nesting.
            foreach (Control k in c.Controls)
            {
                yield return k;
                // Each level adds one nested iterator, so deep trees cost one enumerator per level
                // on the way down.
                foreach (Control u in Alle(k)) yield return u;
            }
        }

        /// <summary>Ausgangslage im Testregister: Deutsch, hell, heute schon gesucht (keine Suche im Hintergrund).</summary>
        internal static Fenster Hauptfenster(Testregister r)
        {
            // Language and theme are chosen before the window is built so its constructor reads
            // them; the tests then expect index 1 in the language list for "de" and index 0 in the
            // theme segments for "hell".
            Netz.Waehle(Netz.SPRACHE, "de");
            Netz.Waehle(Netz.FARBSCHEMA, "hell");
            // Today's date in invariant yyyy-MM-dd form under UpdateGeprueft; the invariant
            // culture keeps the stored text the same on any test machine.
            r.Setze(Registry.CurrentUser, Netz.Schluessel, "UpdateGeprueft", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            Fenster f = new Fenster(Aufruf.Lies(new string[0]));
            f.Show();
            // The condition never becomes true, so this wait does not watch for any state and only
            // uses up its limit of 1.
            Material.Warte(() => false, 1);
            return f;
        }

        private static void Schliesse(Fenster f)
        {
            f.Close();
            f.Dispose();
            // Sprache keeps its setting across tests, so German is set again here even after a
            // test switched to English.
            Sprache.Setze("de");
        }

        [Fact]
        public void Einstellungen_SpracheDesignSuche_GespeichertUndAngewandt()
        {
            using (var r = new Testregister())
            {
                Fenster f = Hauptfenster(r);
                try
                {
                    // Captured before the language switch; the same control object must later read
                    // "Copy all", which shows existing controls are relabelled, not replaced.
                    Control alles = Alle(f).First(c => c.Text == "Alles kopieren");
                    Color hell = f.BackColor;
                    f.OeffneHilfe();
                    // Single fails if the help window or its Hinweis is missing or appears twice.
                    Hinweis stand = Alle(f.OwnedForms.OfType<Hilfefenster>().Single()).OfType<Hinweis>().Single();
                    Assert.Equal("Noch nicht geprüft", stand.Text);

                    f.OeffneEinstellungen();
                    Einstellungsfenster e = f.OwnedForms.OfType<Einstellungsfenster>().Single();
                    Klappwahl sprache = Alle(e).OfType<Klappwahl>().Single();
                    // The filter keeps the language drop-down out of the match, so the one
                    // remaining Segmente is the theme choice.
                    Segmente design = Alle(e).OfType<Segmente>().Single(s => !(s is Klappwahl));
                    CheckBox suche = Alle(e).OfType<CheckBox>().Single();
                    // Expected start state from Hauptfenster: German at index 1, light at index 0,
                    // search on.
                    Assert.Equal(1, sprache.SelectedIndex);
                    Assert.Equal(0, design.SelectedIndex);
                    Assert.True(suche.Checked);

                    // Tägliche Suche aus: gespeichert, die offene Hilfe zeigt es gleich
                    suche.Checked = false;
                    // Gives the change a wait before the stored value is checked.
                    Material.Warte(() => false, 1);
                    Assert.False(Netz.Erlaubt(U));
                    // The switch is stored at the user level, which Netz.Ebene reports as
                    // "Benutzer".
                    Assert.Equal("Benutzer", Netz.Ebene(U));
                    // The help window stays open and updates its text without being reopened.
                    Assert.Equal("Suche ausgeschaltet", stand.Text);

                    // Dunkel: gespeichert, Thema und Farben des Fensters wechseln
                    design.SelectedIndex = 1;
                    bool fest;
                    Assert.Equal("dunkel", Netz.Text(Netz.FARBSCHEMA, out fest));
                    Assert.True(Thema.Dunkel);
                    Assert.NotEqual(hell, f.BackColor);
                    // GetBrightness is the HSL lightness between 0 and 1; below 0.5 the new
                    // background is dark.
                    Assert.True(f.BackColor.GetBrightness() < 0.5);
                    // The open dialog takes on the same background as the main window.
                    Assert.Equal(f.BackColor, e.BackColor);

                    // Englisch: gespeichert, Hauptfenster, Hilfe und Dialog neu beschriftet
                    sprache.SelectedIndex = 2;
                    Assert.Equal("en", Netz.Text(Netz.SPRACHE, out fest));
                    Assert.Equal("Copy all", alles.Text);
                    Assert.Equal("Check switched off", stand.Text);
                    // StartsWith leaves room for more text after the title word.
                    Assert.StartsWith("Settings", e.Text);
                    Assert.Contains(Alle(e), c => c.Text == "Saved");
                }
                finally { Schliesse(f); }
            }
        }

        [Fact]
        public void Einstellungen_VorgabeDesBetriebsSperrtDieWahl()
        {
            using (var r = new Testregister())
            {
                // Language policy in the machine branch, theme policy in the user branch, and the
                // update value 0 in the machine branch of the normal key; Hauptfenster then stores
                // de and hell, so the asserts below show the policy winning over stored settings.
                r.Setze(Registry.LocalMachine, Netz.Richtlinie, Netz.SPRACHE, "it");
                r.Setze(Registry.CurrentUser, Netz.Richtlinie, Netz.FARBSCHEMA, "dunkel");
                r.Setze(Registry.LocalMachine, Netz.Schluessel, U, 0);
                Fenster f = Hauptfenster(r);
                try
                {
                    // Die Vorgabe gilt vor dem Gespeicherten (de, hell)
                    Assert.Equal("it", Sprache.Code);
                    Assert.True(Thema.Dunkel);
                    f.OeffneEinstellungen();
                    Einstellungsfenster e = f.OwnedForms.OfType<Einstellungsfenster>().Single();
                    Klappwahl sprache = Alle(e).OfType<Klappwahl>().Single();
                    Segmente design = Alle(e).OfType<Segmente>().Single(s => !(s is Klappwahl));
                    CheckBox suche = Alle(e).OfType<CheckBox>().Single();
                    // Index 5 in the language list is Italian; every control is shown with the
                    // policy value and disabled.
                    Assert.Equal(5, sprache.SelectedIndex);
                    Assert.False(sprache.Enabled);
                    Assert.Equal(1, design.SelectedIndex);
                    Assert.False(design.Enabled);
                    Assert.False(suche.Checked);
                    Assert.False(suche.Enabled);
                    // Three controls carry the Italian notice, the same count as the three locked
                    // settings.
                    Assert.Equal(3, Alle(e).Count(c => c.Text.Contains("Impostato dall'amministratore")));
                }
                finally { Schliesse(f); }
            }
        }

        [Fact]
        public void Sprache_VorrangAufrufGespeichertSystem()
        {
            // The UI culture is saved because the test replaces it to stand for the system
            // language; the finally block puts it back.
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Of two valid codes the second argument wins over the first.
                Sprache.Setze("it", "fr");
                Assert.Equal("fr", Sprache.Code);
                // Nur blanke Zweierkennungen, gestutzt und klein
                Sprache.Setze(" IT ", "de-DE");
                Assert.Equal("it", Sprache.Code);
                // With "xx" unknown and "" empty, the system culture decides: es-MX gives "es",
                // its region part dropped.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX");
                Sprache.Setze("xx", "");
                Assert.Equal("es", Sprache.Code);
                // Eine fremde Systemsprache ergibt Englisch
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
                // Japanese has no entry in the table, so the fallback is English.
                Sprache.Setze(null, null);
                Assert.Equal("en", Sprache.Code);
                // Eine unbekannte Wahl lässt die Sprache stehen
                Assert.False(Sprache.Setze("jp"));
                Assert.Equal("en", Sprache.Code);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = ui;
                Sprache.Setze("de");
            }
        }

        [Fact]
        public void Sprache_RueckfallPraefixUndZahlenform()
        {
            try
            {
                Sprache.Setze("fr");
                // The German source text is the lookup key for each translation.
                Assert.Equal("Tout copier", Sprache.T("Alles kopieren"));
                // Fehlt der Text, bleibt das Deutsche
                Assert.Equal("Gibt es nicht", Sprache.T("Gibt es nicht"));
                // Bekannte Präfixe getrennt übersetzt, auch geschachtelt
                Assert.Equal("Erreur : Fichier introuvable", Sprache.T("Fehler: Datei nicht gefunden"));
                Assert.Equal("Erreur : Signature : xyz", Sprache.T("Fehler: Signatur: xyz"));
                // Numbers follow the chosen language: 0.5 becomes "0,5" in French and German and
                // "0.5" in English.
                Assert.Equal("Dernière vérification 0,5", Sprache.T("Zuletzt geprüft {0}", 0.5));
                Sprache.Setze("en");
                Assert.Equal("Last checked 0.5", Sprache.T("Zuletzt geprüft {0}", 0.5));
                Sprache.Setze("de");
                Assert.Equal("Fehler: Datei nicht gefunden", Sprache.T("Fehler: Datei nicht gefunden"));
                Assert.Equal("Zuletzt geprüft 0,5", Sprache.T("Zuletzt geprüft {0}", 0.5));
            }
            finally { Sprache.Setze("de"); }
        }

        [Fact]
        public void Sprache_TabelleVollstaendigMitGleichenPlatzhaltern()
        {
            // Rohtabelle is flat: each row holds CODES.Length entries, one per language, the first
            // being the text the others are compared with.
            string[] roh = Sprache.Rohtabelle;
            int n = Sprache.CODES.Length;
            // A remainder would leave a row short and shift every later row.
            Assert.Equal(0, roh.Length % n);
            for (int z = 0; z < roh.Length; z += n)
            {
                // Every translation must carry the same placeholders as the first entry of its
                // row, otherwise formatting with the row's arguments would show wrong values or
                // throw.
                string soll = Platzhalter(roh[z]);
                for (int i = 1; i < n; i++)
                    Assert.True(soll == Platzhalter(roh[z + i]), roh[z] + " → " + roh[z + i]);
            }
        }

        private static string Platzhalter(string s)
        {
            // Matches "{", digits and anything up to "}", so "{0:N0}" counts as one token; tokens
            // are sorted, so their order may differ between languages but each one and its count
            // must match, and null counts as no placeholders.
            return string.Join(",", Regex.Matches(s ?? "", @"\{\d+[^}]*\}").Cast<Match>().Select(m => m.Value).OrderBy(t => t));
        }
    }
}
