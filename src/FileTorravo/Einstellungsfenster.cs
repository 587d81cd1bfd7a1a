/*
 * Builds a settings dialog with three choices laid out top to bottom in fixed rows: language,
 * color scheme and the daily update check. The constructor reads each current value from Netz,
 * which also reports whether a policy fixes it, fills the controls, and only then hooks the change
 * events. Each handler writes the choice through Netz.Waehle, tells the owning Fenster to apply
 * it, and refreshes the notes through ZeigeHinweise. Beschrifte can be called again from outside
 * to relabel everything in the current language. The laedt flag keeps its list refills from being
 * taken as user choices.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZenlaLia;

namespace FileTorravo
{
    // Sprache, Design und Updatesuche. Jede Wahl gilt sofort und wird im Benutzerzweig
    // gespeichert; was eine Richtlinie vorgibt, bleibt gesperrt.
    internal class Einstellungsfenster : Dialogfenster
    {
        // Werte in der Reihenfolge der Segmente Hell, Dunkel, Wie Windows
        private static readonly string[] SCHEMATA = { "hell", "dunkel", "auto" };

        // Eine Wahl, die nicht gespeichert werden konnte, gilt bis zum Programmende und wird
        // beim nächsten Öffnen wieder gezeigt; null heißt: es gilt das Gespeicherte.
        private static string spracheOffen, schemaOffen;

        private readonly Fenster fenster;
        private readonly Zeile ueberSprache, ueberDesign, zuSprache, zuDesign, zuSuche, ergebnis;
        private readonly Klappwahl sprache;
        private readonly Segmente design;
        private readonly Kaestchen suche;
        private readonly Label linie;
        private readonly Knopf zu;
        /// <summary>
        /// Set once in the constructor from Netz. A fixed setting leaves its control disabled and
        /// adds the administrator note under it.
        /// </summary>
        private readonly bool spracheFest, schemaFest, sucheFest;
        // Deutscher Text nach der letzten Änderung: "", "Gespeichert" oder der Hinweis auf
        // fehlende Schreibrechte
        private string gespeichert = "";
        // Während Beschrifte die Einträge neu füllt, gilt kein Wechsel als Wahl
        private bool laedt;

        public Einstellungsfenster(Fenster f) : base(Titel(Sprache.T("Einstellungen")), 500)
        {
            fenster = f;
            // x is the left edge of the control column, and the labels sit in the band from 20 to
            // x - 12 to its left. b is the control width that leaves a 20 margin on the right.
            // Each choice row advances y by 62: a control 32 high, then its note 18 high starting
            // 34 below the top of the row.
            double x = 120, b = B - x - 20, y = 16;

            ueberSprache = Beschriftung("schwach", 12.5, 20, y + 6, x - 32, 20);
            sprache = new Klappwahl();
            sprache.Font = Thema.Schriftart(12.5f, false, false);
            Bau.Platz(sprache, x, y, b, 32);
            Controls.Add(sprache);
            zuSprache = Beschriftung("leise", 11.5, x, y + 34, b, 18);
            y += 62;

            ueberDesign = Beschriftung("schwach", 12.5, 20, y + 6, x - 32, 20);
            design = new Segmente();
            design.Font = Thema.Schriftart(12.5f, false, false);
            Bau.Platz(design, x, y, b, 32);
            Controls.Add(design);
            zuDesign = Beschriftung("leise", 11.5, x, y + 34, b, 18);
            y += 62;

            linie = new Label { AutoSize = false, Text = "" };
            Bau.Platz(linie, 20, y, B - 40, 1);
            Controls.Add(linie);
            y += 13;

            suche = new Kaestchen();
            suche.Font = Thema.Schriftart(12.5f, false, false);
            Bau.Platz(suche, 18, y, B - 38, 24);
            Controls.Add(suche);
            // Unter dem Text des Kästchens, nicht unter dem Kästchen
            zuSuche = Beschriftung("leise", 11.5, 18 + Kaestchen.TEXT, y + 24, B - 38 - Kaestchen.TEXT, 18);
            y += 50;

            ergebnis = Beschriftung("leise", 11.5, 20, y, B - 40, 18);
            y += 26;

            // The button starts with an empty text and gets its label in Beschrifte, which runs
            // before the dialog is shown.
            zu = Fussknopf("", "normal", "", 0, 110, (_, _) => Close());

            // Anfangswerte: die Vorgabe der Richtlinie, sonst das Gespeicherte; die Ereignisse
            // hängen erst danach an, damit nichts davon als Wahl gilt
            string wert = Netz.Text("Sprache", out spracheFest);
            if (!spracheFest && spracheOffen != null) wert = spracheOffen;
            // Beschrifte has to run before the indices are set, because it fills the Items lists
            // those indices point into. At this point both lists are still unselected, so nothing
            // is restored.
            Beschrifte();
            // Entry 0 is "Wie Windows", placed ahead of the languages in Sprache.NAMEN order, so
            // the column from Sprache.Spalte is shifted by one.
            sprache.SelectedIndex = Sprache.Spalte(wert) + 1;
            sprache.Enabled = !spracheFest;

            wert = Netz.Text("Farbschema", out schemaFest);
            if (!schemaFest && schemaOffen != null) wert = schemaOffen;
            // Anything other than "hell" or "dunkel" selects the third segment, including "auto"
            // and any unknown stored value; for example, "blau" gives index 2.
            design.SelectedIndex = wert == "hell" ? 0 : wert == "dunkel" ? 1 : 2;
            design.Enabled = !schemaFest;

            sucheFest = Netz.Festgelegt("UpdatePruefung");
            // The two values are read separately. The box shows whether checking is on, while the
            // lock depends only on whether a policy sets it.
            suche.Checked = Netz.Erlaubt("UpdatePruefung");
            suche.Enabled = !sucheFest;

            sprache.SelectedIndexChanged += (_, _) => SpracheGewaehlt();
            design.SelectedIndexChanged += (_, _) => DesignGewaehlt();
            suche.CheckedChanged += (_, _) => SucheGewaehlt();

            ZeigeHinweise();
            Fertig(y, zu);
            linie.BackColor = Thema.Trenner;
        }

        private Zeile Beschriftung(string rolle, double px, double x, double y, double b, double h)
        {
            Zeile z = Bau.NeuText("", rolle, px, false);
            Bau.Platz(z, x, y, b, h);
            Controls.Add(z);
            return z;
        }

        public void Beschrifte()
        {
            // The previous flag is restored at the end rather than cleared, so a call made while
            // laedt is already set leaves it set.
            bool war = laedt;
            laedt = true;
            Text = Titel(Sprache.T("Einstellungen"));
            ueberSprache.Text = Sprache.T("Sprache");
            ueberDesign.Text = Sprache.T("Design");
            sprache.AccessibleName = ueberSprache.Text;
            design.AccessibleName = ueberDesign.Text;

            // Die Namen der Sprachen stehen in ihrer eigenen Sprache; nur "Wie Windows" wird übersetzt
            int s = sprache.SelectedIndex, d = design.SelectedIndex;
            // Clearing Items drops the selection, and the refill can raise SelectedIndexChanged.
            // The old indices are kept and put back, and laedt stops the handlers from saving
            // anything. The item order must stay in step with Sprache.CODES and SCHEMATA, which
            // the handlers index by position.
            sprache.Items.Clear();
            sprache.Items.Add(Sprache.T("Wie Windows"));
            foreach (string n in Sprache.NAMEN) sprache.Items.Add(n);
            design.Items.Clear();
            design.Items.Add(Sprache.T("Hell"));
            design.Items.Add(Sprache.T("Dunkel"));
            design.Items.Add(Sprache.T("Wie Windows"));
            if (s >= 0) sprache.SelectedIndex = s;
            if (d >= 0) design.SelectedIndex = d;
            // Forces a repaint so the new item texts appear at once.
            sprache.Invalidate();
            design.Invalidate();

            suche.Text = Sprache.T("Einmal täglich nach einer neueren Version suchen");
            zu.Text = Sprache.T("Schließen");
            laedt = war;
            // The notes are rebuilt last because they read design.SelectedIndex, which is restored
            // just above.
            ZeigeHinweise();
        }

        // Die Zeilen unter den Wahlen und das Ergebnis der letzten Änderung
        private void ZeigeHinweise()
        {
            string fest = Sprache.T("Vom Administrator festgelegt");
            zuSprache.Text = spracheFest ? fest : "";

            // Only the "Wie Windows" segment shows what Windows currently uses; for example, it
            // shows "Zurzeit Dunkel" when the system is dark.
            string jetzt = design.SelectedIndex == 2
                ? Sprache.T("Zurzeit {0}", Sprache.T(Fenster.SystemDunkel() ? "Dunkel" : "Hell")) : "";
            zuDesign.Text = Verbinde(jetzt, schemaFest ? fest : "");

            // DateTime.MinValue from Netz.Geprueft means no check has been recorded. Any other
            // date is shown either as today or as a short date formatted with Sprache.Zahlen.
            DateTime tag = Netz.Geprueft();
            string zuletzt = tag == DateTime.MinValue ? Sprache.T("Noch nicht geprüft")
                : tag == DateTime.Today ? Sprache.T("Zuletzt geprüft heute")
                : Sprache.T("Zuletzt geprüft am {0}", tag.ToString("d", Sprache.Zahlen));
            zuSuche.Text = Verbinde(zuletzt, sucheFest ? fest : "");
            suche.AccessibleDescription = zuSuche.Text;

            // gespeichert holds the German key and is translated only here, so a language switch
            // also translates the last result. The warn role is used only for the failure text.
            ergebnis.Text = Sprache.T(gespeichert);
            Bau.Rolle(ergebnis, gespeichert == "Gespeichert" || gespeichert.Length == 0 ? "leise" : "warn");
        }

        private static string Verbinde(string a, string b)
        {
            // Joins two note parts with a middle dot only when both are non-empty; for example,
            // ("Zurzeit Hell", "") gives "Zurzeit Hell".
            return a.Length > 0 && b.Length > 0 ? a + " · " + b : a + b;
        }

        private void Merke(bool ok)
        {
            gespeichert = ok ? "Gespeichert" : "Nicht gespeichert (keine Schreibrechte) · gilt bis zum Schließen";
        }

        private void SpracheGewaehlt()
        {
            if (laedt || sprache.SelectedIndex < 0) return;
            // Index 0 stores "auto", and index n stores Sprache.CODES[n - 1], so entry 1 maps to
            // the first code.
            string wert = sprache.SelectedIndex == 0 ? "auto" : Sprache.CODES[sprache.SelectedIndex - 1];
            bool ok = Netz.Waehle("Sprache", wert);
            // A failed save keeps the value in spracheOffen so that a later dialog shows it again.
            // A successful save clears it so that the stored value applies.
            spracheOffen = ok ? null : wert;
            Merke(ok);
            // Fenster beschriftet danach auch diesen Dialog neu
            fenster.WaehleSprache(wert);
            ZeigeHinweise();
        }

        private void DesignGewaehlt()
        {
            if (laedt || design.SelectedIndex < 0) return;
            // The segment index maps straight into SCHEMATA: 0 is hell, 1 is dunkel and 2 is auto.
            string wert = SCHEMATA[design.SelectedIndex];
            bool ok = Netz.Waehle("Farbschema", wert);
            schemaOffen = ok ? null : wert;
            Merke(ok);
            fenster.WaehleFarbschema(wert);
            ZeigeHinweise();
        }

        private void SucheGewaehlt()
        {
            if (laedt) return;
            // The update check has no unsaved fallback like spracheOffen; only the result text
            // records a failed save.
            Merke(Netz.Waehle("UpdatePruefung", suche.Checked));
            fenster.UpdateSucheGeaendert();
            ZeigeHinweise();
        }

        public override void Umfaerben()
        {
            base.Umfaerben();
            // The divider is a plain Label whose BackColor is set by hand, so it is recolored here
            // after the base class recolors the rest.
            linie.BackColor = Thema.Trenner;
        }

        // Ein Kästchen in den Farben des Baukastens und mitskaliert; das von Windows Forms
        // bliebe in jedem Design hell und bei jedem Maßstab gleich klein.
        private sealed class Kaestchen : CheckBox
        {
            // Seite des Kästchens und Beginn des Texts (ungeskaliert)
            private const float SEITE = 18;
            public const double TEXT = 28;
            private bool ueber;

            public Kaestchen()
            {
                // UserPaint hands all drawing to OnPaint, and double buffering with ResizeRedraw
                // avoids flicker and stale pixels when scaling changes the size. Turning off
                // UseMnemonic keeps an ampersand in a translated text literal.
                SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                    | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
                AutoSize = false;
                UseMnemonic = false;
            }

            /// <summary>
            /// Hover, check state and enabled state each change the drawn look, so each one
            /// triggers a repaint.
            /// </summary>
            protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); ueber = true; Invalidate(); }
            protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); ueber = false; Invalidate(); }
            protected override void OnCheckedChanged(EventArgs e) { base.OnCheckedChanged(e); Invalidate(); }
            protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); Invalidate(); }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                Color grund = Thema.Grund(this);
                // The background is filled first because AllPaintingInWmPaint skips the separate
                // background erase.
                using (SolidBrush pinsel = new SolidBrush(grund)) g.FillRectangle(pinsel, ClientRectangle);
                Thema.Glatt(g);
                // k is the box side at the current scale. The rectangle is offset by half a pixel
                // and made one pixel smaller so that a 1-pixel outline lands on whole pixels.
                float k = Thema.F(SEITE), radius = Thema.F(4);
                // Links Raum für den Fokusrahmen
                RectangleF r = new RectangleF(Thema.F(2) + 0.5f, (Height - k) / 2f + 0.5f, k - 1, k - 1);
                if (Checked)
                {
                    Thema.Fuelle(g, r, radius, Enabled ? Thema.Akzent : Sperre.Flaeche(Thema.Akzent, grund));
                    using (Pen stift = new Pen(Enabled ? Thema.AufAkzent : Sperre.Schrift(Thema.AufAkzent, grund), Thema.F(1.8f)))
                    {
                        stift.StartCap = stift.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                        stift.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                        // The check mark is three points given as fractions of the box, so it
                        // scales with k.
                        g.DrawLines(stift, new[]
                        {
                            new PointF(r.X + r.Width * 0.25f, r.Y + r.Height * 0.52f),
                            new PointF(r.X + r.Width * 0.43f, r.Y + r.Height * 0.7f),
                            new PointF(r.X + r.Width * 0.76f, r.Y + r.Height * 0.32f)
                        });
                    }
                }
                else
                {
                    // Hover lightens only an unchecked, enabled box. Disabled colors are blended
                    // against the background by Sperre.
                    Color feld = !Enabled ? Sperre.Flaeche(Thema.Feld, grund) : ueber ? Thema.FeldHover : Thema.Feld;
                    Thema.Fuelle(g, r, radius, feld);
                    Thema.Umriss(g, r, radius, Enabled ? Thema.FeldRandStark : Sperre.Flaeche(Thema.FeldRand, grund), 1);
                }
                if (Focused && ShowFocusCues) Sperre.Fokus(g, RectangleF.Inflate(r, Thema.F(2), Thema.F(2)), radius + Thema.F(2));
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                int x = Thema.S((float)TEXT);
                // The text starts at the scaled TEXT offset, the same offset the layout uses for
                // the note below. The width is kept at least 1 for very narrow controls.
                Thema.Schreibe(g, Text, Font, new Rectangle(x, 0, Math.Max(1, Width - x), Height),
                    Enabled ? Thema.Text : Sperre.Schrift(Thema.Text, grund), false, false);
            }
        }
    }
}
