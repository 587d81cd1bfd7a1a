using Microsoft.Win32;
using Xunit;

namespace FileTorravo.Tests
{
    /// <summary>Vorgaben im Register: Richtlinie des Rechners vor der des Benutzers vor dem Programmzweig.</summary>
    public class NetzTests
    {
        private const string U = Netz.UPDATE;
        private static readonly RegistryKey HKLM = Registry.LocalMachine, HKCU = Registry.CurrentUser;

        private static void Gilt(bool erlaubt, bool festgelegt, string ebene)
        {
            Assert.Equal(erlaubt, Netz.Erlaubt(U));
            Assert.Equal(festgelegt, Netz.Festgelegt(U));
            Assert.Equal(ebene, Netz.Ebene(U));
        }

        [Fact]
        public void Schalter_ReihenfolgeDerEbenen()
        {
            using (var r = new Testregister())
            {
                Gilt(true, false, "Vorgabe");
                // Der Benutzer schaltet aus, was er selbst gewählt hat
                Assert.True(Netz.Waehle(U, false));
                Gilt(false, false, "Benutzer");
                // Im Programmzweig des Rechners zählt nur die 0
                r.Setze(HKLM, Netz.Schluessel, U, 1);
                Gilt(false, false, "Benutzer");
                Netz.Waehle(U, true);
                r.Setze(HKLM, Netz.Schluessel, U, 0);
                Gilt(false, true, "Rechner");
                // Richtlinie des Benutzers vor dem Rechnerzweig, auch als Ziffernfolge
                r.Setze(HKCU, Netz.Richtlinie, U, "1");
                Gilt(true, true, "Richtlinie");
                // Richtlinie des Rechners vor der des Benutzers; jeder Wert außer 0 schaltet ein
                r.Setze(HKLM, Netz.Richtlinie, U, 0);
                Gilt(false, true, "Richtlinie");
                r.Setze(HKLM, Netz.Richtlinie, U, 7);
                Gilt(true, true, "Richtlinie");
                // Kein Zahlwert gilt als nicht gesetzt
                r.Setze(HKLM, Netz.Richtlinie, U, "aus");
                r.Setze(HKCU, Netz.Richtlinie, U, new byte[] { 0 });
                Gilt(false, true, "Rechner");
            }
        }

        [Fact]
        public void Textwert_RichtlinieVorBenutzer()
        {
            using (var r = new Testregister())
            {
                bool fest;
                Assert.Equal("", Netz.Text(Netz.SPRACHE, out fest));
                Assert.False(fest);
                // Gespeichertes des Benutzers: gestutzt und klein
                Netz.Waehle(Netz.SPRACHE, " FR ");
                Assert.Equal("fr", Netz.Text(Netz.SPRACHE, out fest));
                Assert.False(fest);
                // Der Programmzweig des Rechners zählt für Texte nicht
                r.Setze(HKLM, Netz.Schluessel, Netz.SPRACHE, "it");
                Assert.Equal("fr", Netz.Text(Netz.SPRACHE, out fest));
                r.Setze(HKCU, Netz.Richtlinie, Netz.SPRACHE, "es");
                Assert.Equal("es", Netz.Text(Netz.SPRACHE, out fest));
                Assert.True(fest);
                r.Setze(HKLM, Netz.Richtlinie, Netz.SPRACHE, "en");
                Assert.Equal("en", Netz.Text(Netz.SPRACHE, out fest));
                // Zu lang oder keine Zeichenkette: die nächste Ebene entscheidet
                r.Setze(HKLM, Netz.Richtlinie, Netz.SPRACHE, new string('x', 17));
                Assert.Equal("es", Netz.Text(Netz.SPRACHE, out fest));
                r.Setze(HKCU, Netz.Richtlinie, Netz.SPRACHE, 1);
                Assert.Equal("fr", Netz.Text(Netz.SPRACHE, out fest));
                Assert.False(fest);
            }
        }

        [Fact]
        public void Lizenznehmer_NurVomBetrieb()
        {
            using (var r = new Testregister())
            {
                // Der Benutzer kann sich nicht selbst eintragen
                Netz.Waehle(Netz.LIZENZNEHMER, "Ich selbst");
                Assert.Equal("", Netz.Lizenznehmer());
                r.Setze(HKLM, Netz.Schluessel, Netz.LIZENZNEHMER, "Rechner GmbH");
                Assert.Equal("Rechner GmbH", Netz.Lizenznehmer());
                r.Setze(HKCU, Netz.Richtlinie, Netz.LIZENZNEHMER, "Benutzer KG");
                Assert.Equal("Benutzer KG", Netz.Lizenznehmer());
                // Steuerzeichen werden Leerzeichen, außen gestutzt, höchstens 100 Zeichen
                r.Setze(HKLM, Netz.Richtlinie, Netz.LIZENZNEHMER, " Muster\tAG\u2028Nord\r\n");
                Assert.Equal("Muster AG Nord", Netz.Lizenznehmer());
                r.Setze(HKLM, Netz.Richtlinie, Netz.LIZENZNEHMER, "  " + new string('a', 99) + "bc");
                Assert.Equal(new string('a', 99) + "b", Netz.Lizenznehmer());
                // Nur Leerraum zählt als leer
                r.Setze(HKLM, Netz.Richtlinie, Netz.LIZENZNEHMER, "\r\n ");
                Assert.Equal("Benutzer KG", Netz.Lizenznehmer());
            }
        }
    }
}
