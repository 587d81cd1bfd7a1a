/*
 * Builds and runs the main window that inspects one file. A background pre-pass opens the file and
 * reads its version data, origin and sidecar checksum. Hashing and two signature threads then run,
 * and a 100 ms WinForms timer polls their shared state and fills the cards. Each check owns a
 * Pruefung object that the worker threads write and only Takt reads on the UI thread, so a newer
 * check can replace it while older threads write only into their own object. At start the window
 * height is chosen from the free screen space by interpolating a table of layout measures, and
 * Baue places every control from those measures. Texts are kept as German keys and translated
 * through Sprache; in Pruefmodus the window stays inactive, writes a report and screenshot once
 * everything is shown, and closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ZenlaLia;

namespace FileTorravo
{
    // Das Hauptfenster
    internal class Fenster : Form
    {
        // Markenblau der Titelleiste
        internal const string MARKE_BLAU = "#005EA3";

        // Fenstermasse: die Breite ist fest, die Hoehe waehlt Plane aus dem
        // freien Platz auf dem Bildschirm.
        private double KOPF, TITEL, KT, TAKT, FH, PU, KA, RAND, VG, H512, SP, BP, luft;
        private const double BREITE = 1080, LEISTE = 46, R = 40, KN = 8, IN = 16, FL = 96,
            INFO = 0;
        /// <summary>
        /// Free height in unscaled units, measured in the constructor from the working area; the
        /// check-mode report prints it.
        /// </summary>
        private double frei;

        // Masse bei Luft 0 und bei Luft 1:
        // KOPF, TITEL, KT, TAKT, FH, PU, KA, RAND, VG, H512, SP, BP
        private static readonly double[,] MASSE = {
            {46, 56}, {6, 10}, {34, 40}, {31, 36}, {26, 28}, {11, 16}, {6, 12}, {5, 12}, {8, 16}, {42, 44}, {5, 10}, {5, 10}};

        /// <summary>
        /// Interpolates each row of MASSE linearly between its two columns and floors the result;
        /// the added 1e-9 keeps a value meant to be whole from being floored one unit too low by
        /// rounding. Example: t = 0.5 gives KOPF = floor(46 + 0.5 × 10) = 51 and the sixth row
        /// floor(11 + 2.5) = 13.
        /// </summary>
        private static double[] Masse(double t)
        {
            double[] d = new double[MASSE.GetLength(0)];
            for (int i = 0; i < d.Length; i++)
                d[i] = Math.Floor(MASSE[i, 0] + t * (MASSE[i, 1] - MASSE[i, 0]) + 1e-9);
            return d;
        }

        /// <summary>
        /// Stores t and copies the interpolated measures into the instance fields in the row order
        /// of MASSE; Baue reads these fields, so the constructor calls this before Baue.
        /// </summary>
        private void SetzeMasse(double t)
        {
            luft = t;
            double[] d = Masse(t);
            KOPF = d[0]; TITEL = d[1]; KT = d[2]; TAKT = d[3]; FH = d[4];
            PU = d[5]; KA = d[6]; RAND = d[7]; VG = d[8]; H512 = d[9];
            SP = d[10]; BP = d[11];
        }

        // Fussplan: Lage von Statuskarte, Knopfband und Urheberzeile
        internal struct Fussplan
        {
            public double KarteHoehe, FeldOben, BandOben, BandHoehe, KnopfOben, RechtOben, RechtHoehe, ZahnradRand, SchriftUnten, Hoehe;
        }

        internal static Fussplan PlaneFuss(double fh, double sp, double bp, double ka)
        {
            Fussplan p = new Fussplan();
            p.KarteHoehe = fh + 2 * sp; p.FeldOben = sp;
            p.BandOben = p.KarteHoehe + ka;
            p.BandHoehe = fh + 2 * bp;
            p.KnopfOben = p.BandOben + bp;
            p.RechtHoehe = IN; p.RechtOben = p.KnopfOben + fh + 2 - p.RechtHoehe;
            // ZahnradRand centres a MODUS_HOEHE-high button in the band; Baue places the gear
            // button from the bottom of the left bar with it.
            p.ZahnradRand = (p.BandHoehe - MODUS_HOEHE) / 2; p.SchriftUnten = p.BandHoehe + 24;
            p.Hoehe = p.BandOben + p.BandHoehe;
            return p;
        }

        /// <summary>
        /// Footer height for a given t, computed without an instance so Hoehe and Rollkante can use
        /// it.
        /// </summary>
        internal static double Fusshoehe(double t)
        {
            double[] d = Masse(t);
            return PlaneFuss(d[4], d[10], d[11], d[6]).Hoehe;
        }

        /// <summary>
        /// Total client height for t: a gap, the Datei card, a gap, the Version/Signatur row, a
        /// gap, the Prüfsummen card, RAND and the footer. The three bracketed sums mirror hd, h and
        /// h2 in Baue, and Rollkante compares the scroll area against Hoehe minus Fusshoehe, so
        /// these formulas must stay in step with Baue. Worked: t = 1 gives 12 + 120 + 12 + 300 + 12
        /// + 252 + 12 + 108 = 828, t = 0 gives 677.
        /// </summary>
        internal static double Hoehe(double t)
        {
            double[] d = Masse(t);
            double kt = d[2], zeilenTakt = d[3], fh = d[4], pu = d[5], ka = d[6], rd = d[7], vg = d[8], h512 = d[9];
            return ka + (kt + zeilenTakt + fh + pu) + ka + (kt + 5 * zeilenTakt + fh + 8 + fh + pu) + ka + (kt + 3 * zeilenTakt + h512 + vg + fh + pu) + rd + Fusshoehe(t);
        }

        /// <summary>
        /// Tries t from 1.0 down in steps of 0.05 and keeps the first, largest value whose height
        /// plus INFO fits into frei, returning false. Only when even t = 0 (677 units) is too tall
        /// does it set luft to 0 and return true. Example: frei 1000 is accepted at t = 1 on the
        /// first pass.
        /// </summary>
        internal static bool Plane(double frei, out double luft)
        {
            for (int zaehler = 20; zaehler >= 0; zaehler--)
            {
                luft = zaehler / 20.0;
                if (Hoehe(luft) + INFO <= frei)
                    return false;
            }
            luft = 0;
            return true;
        }

        internal const double KNOPFZEILE = 8;
        internal const double ZEILE_UNTEN = 0;
        /// <summary>
        /// MODUS_OBEN is the top of the first mode button, MODUS_TAKT the vertical step to the
        /// second, MODUS_HOEHE the height of mode and gear buttons.
        /// </summary>
        private const double MODUS_OBEN = 12, MODUS_HOEHE = 32, MODUS_TAKT = 36;
        /// <summary>
        /// Prefix for signer details read from the embedded block but not confirmed by the trust
        /// check.
        /// </summary>
        private const string UNGEPRUEFT = "ungeprüft: ";
        // Grenze für die Katalogsuche
        internal const long KATALOG_GRENZE = 512L * 1024 * 1024;
        // Nur den Anfang einer Vergleichszeile auswerten
        private const int VERGLEICH_MAX = 4096;

        internal static readonly string[] VERFAHREN = {"MD5", "SHA1", "SHA256", "SHA384", "SHA512"};
        /// <summary>
        /// Each length belongs to the algorithm at the same index in VERFAHREN; Vergleiche and
        /// SucheHex rely on this pairing to map a pasted hash to its row, e.g. 64 characters to
        /// index 2, SHA256.
        /// </summary>
        internal static readonly int[] LAENGEN = { 32, 40, 64, 96, 128 };
        private static readonly CultureInfo INV = CultureInfo.InvariantCulture;

        /// <summary>
        /// Order matters here: scale factor, colours and language come first, then the window is
        /// sized from a provisional height to measure its frame, then the measures are chosen, Baue
        /// creates the controls, and only then are path and theme applied. The timer is created
        /// last and started in OnLoad.
        /// </summary>
        public Fenster(Aufruf a)
        {
            luft = 1;
            aufruf = a;
            pfad = a.Pfad;
            double sk = a.Skalierung;
            // A non-positive scale from the call falls back to system DPI divided by 96, or 1 if
            // that query throws; the result is then clamped to between 1 and
            // Aufruf.GROESSTE_SKALIERUNG.
            if (sk <= 0)
            {
                try { sk = Nativ.SystemDpi() / 96.0; }
                catch { sk = 1; }
            }
            if (sk < 1) sk = 1;
            if (sk > Aufruf.GROESSTE_SKALIERUNG) sk = Aufruf.GROESSTE_SKALIERUNG;
            Thema.Faktor = (float)sk;
            bool dunkel = Dunkelwahl(a.Farbschema);
            SetzeFarben(dunkel);
            bool vorgegeben;
            // The stored language setting and the language from the call are both handed to
            // Sprache; the out flag is not read here.
            Sprache.Setze(Netz.Text("Sprache", out vorgegeben), a.Sprache);
            Klappwahl.Uebersetze = new Func<string, string>(Sprache.T);

            tipp = new ToolTip();
            tipp.AutoPopDelay = 20000;
            // Owner drawing paints tooltips in the theme's field, border and text colours, so they
            // follow the dark or light design.
            tipp.OwnerDraw = true;
            tipp.Draw += delegate (object q, DrawToolTipEventArgs e) {
                using (SolidBrush pinsel = new SolidBrush(Thema.Feld))
                    e.Graphics.FillRectangle(pinsel, e.Bounds);
                using (Pen stift = new Pen(Thema.FeldRandStark))
                    e.Graphics.DrawRectangle(stift, 0, 0, e.Bounds.Width - 1, e.Bounds.Height - 1);
                TextRenderer.DrawText(e.Graphics, e.ToolTipText, e.Font, e.Bounds, Thema.Text,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            };
            Zeile.Helfer = tipp;

            Text = Fenstertitel();
            // Automatic scaling is off because every size passes through Thema.S by hand.
            AutoScaleMode = AutoScaleMode.None;
            Font = Thema.Schriftart(13.5f, false, false);
            StartPosition = FormStartPosition.CenterScreen;
            AllowDrop = true;
            // The drag shows Copy whenever Gezogen finds a list with a non-empty first path; only
            // that first path is checked later.
            DragEnter += delegate (object q, DragEventArgs e) {
                e.Effect = Gezogen(e) != null ? DragDropEffects.Copy : DragDropEffects.None;
            };
            // Exceptions from handling a drop are caught here and shown through MeldeFehler in the
            // status line.
            DragDrop += delegate (object q, DragEventArgs e) {
                try
                {
                    string[] dateien = Gezogen(e);
                    if (dateien != null) Wechsle(dateien);
                }
                catch (Exception fehler) { MeldeFehler(Fehlertext.Zu(fehler)); }
            };

            // The working area of the screen under the mouse pointer supplies the available height
            // and the size cap below.
            Rectangle bereich = Screen.FromPoint(Cursor.Position).WorkingArea;
            // A provisional client height of 100 makes Height − ClientSize.Height reveal the frame
            // thickness.
            ClientSize = new Size(Thema.S((float)BREITE), Thema.S(100f));
            // frei is in unscaled units: e.g. a 1040 px working area, 40 px of frame and scale
            // 1.25 give (1040 − 40) / 1.25 = 800.
            frei = (bereich.Height - (Height - ClientSize.Height)) / sk;
            double t;
            // When nothing fits, Plane yields t = 0 and the next lines cap the window to the
            // working area.
            Plane(frei, out t);
            SetzeMasse(t);
            ClientSize = new Size(Thema.S((float)BREITE), Thema.S((float)(Hoehe(luft) + INFO)));
            // Both dimensions are capped to the working area, and MinimumSize then keeps the
            // window from shrinking below that size.
            Size = new Size(Math.Min(Width, bereich.Width), Math.Min(Height, bereich.Height));
            MinimumSize = Size;

            Baue();
            ZeigePfad();
            SetzeThema(dunkel);
            // When the cards do not fit without scrolling, focus starts on the copy-all button,
            // otherwise on the comparison field.
            ActiveControl = rollt ? (Control)btnAlles : txtVergleich;

            // A WinForms timer ticks on the UI thread, so Takt can update controls directly while
            // it polls background results every 100 ms.
            takt = new System.Windows.Forms.Timer();
            takt.Interval = 100;
            takt.Tick += delegate { Takt(); };
        }

        // Fenstertitel mit Fassung
        internal static string Nummer()
        {
            // Any failure to read the assembly version yields an empty string, which callers treat
            // as no version.
            try { return Nummer(typeof(Fenster).Assembly.GetName().Version); }
            catch { return ""; }
        }

        internal static string Nummer(Version v)
        {
            // Formats as major.minor.build with invariant digits; an unset build (−1) becomes 0,
            // so version 2.3 prints as 2.3.0.
            return v.Major.ToString(INV) + "." + v.Minor.ToString(INV) + "." + Math.Max(0, v.Build).ToString(INV);
        }

        private static string Fassung()
        {
            string n = Nummer();
            return n.Length > 0 ? "Version " + n : "";
        }

        internal static string Fenstertitel()
        {
            string n = Nummer();
            // Without a version number the title is the bare program name.
            return "File-TorraVo" + (n.Length > 0 ? " " + n : "");
        }

        internal static string Versionstext() { return Fassung(); }
        internal static string Copyrighttext() { return Urheber(); }

        // Urheberzeile aus der Assembly
        private static string Urheber()
        {
            try
            {
                object[] a = typeof(Fenster).Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (a.Length > 0)
                    return (((AssemblyCopyrightAttribute)a[0]).Copyright ?? "").Replace("(c)", "©").Replace(" - ", "–");
            }
            catch { }
            return "";
        }

        // Farben je Design: Name im Thema, dunkel, hell
        private static readonly string[,] FARBEN = {
            {"Rand", "#0B1220", "#E8ECF1"}, {"Flaeche", "#111B2B", "#E8ECF1"},
            {"Karte", "#0B1220", "#F3F5F8"}, {"Band", "#1B3554", "#CFE2F6"},
            {"Linie", "#C8A95A", "#5B8AC8"}, {"Text", "#F2F5FA", "#1B1B1B"},
            {"Text2", "#9AABC2", "#555555"}, {"Text3", "#8696B0", "#5C6470"},
            {"Akzent", "#5AB4FF", MARKE_BLAU}, {"AufAkzent", "#0B1220", "#FFFFFF"},
            {"AufZustand", "#0B1220", "#FFFFFF"},
            {"Ok", "#3DBE6C", "#0F7B0F"}, {"Fehler", "#E8695C", "#C42B1C"},
            {"Warn", "#E7B052", "#8A5300"}, {"Offen", "#34465F", "#B9C0C9"},
            {"Balken", "#2A3C5C", "#D0D6DE"}, {"Trenner", "#223250", "#D5DAE1"},
            {"Feld", "#1A2435", "#FFFFFF"}, {"FeldHover", "#222E42", "#F6F6F6"},
            {"FeldRand", "#2B3749", "#C2C8D0"}, {"FeldRandStark", "#62738F", "#7F8792"},
            {"FehlerTon", "#2B2431", "#FDF0EE"}, {"WarnTon", "#2A2B2F", "#FFF6E3"},
            {"OkTon", "#162F33", "#EAF6EA"}, {"ReiterAus", "#0B1220", "#E6E8EB"},
            {"Leiste", MARKE_BLAU, MARKE_BLAU}
        };

        // Systemdesign aus der Registrierung
        internal static bool SystemDunkel()
        {
            try
            {
                // A stored AppsUseLightTheme value of 0 selects dark; a missing value, another
                // type or any exception gives light.
                object v = Microsoft.Win32.Registry.GetValue(
                    "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize",
                    "AppsUseLightTheme", null);
                return v is int && (int)v == 0;
            }
            catch { return false; }
        }

        // hell/dunkel kommt aus dem Aufruf oder der Vorgabe; sonst gilt das Systemdesign
        private static bool Dunkelwahl(string farbschema)
        {
            // Only 'hell' and 'dunkel' from the call are final; any other value defers to the
            // stored Farbschema setting, and when that is neither, the system design decides.
            string code = farbschema;
            if (code != "hell" && code != "dunkel")
            {
                bool vorgegeben;
                code = Netz.Text("Farbschema", out vorgegeben);
            }
            return code == "dunkel" || code != "hell" && SystemDunkel();
        }

        // Farben liegen auf ZenlaLia.Thema
        private static void SetzeFarben(bool dunkel)
        {
            // Sets each static field named in the first column on ZenlaLia.Thema by reflection,
            // choosing the dark or light column; every name in FARBEN must exist as a field there,
            // since GetField would otherwise return null.
            Type t = typeof(ZenlaLia.Thema);
            for (int i = 0; i < FARBEN.GetLength(0); i++)
                t.GetField(FARBEN[i, 0]).SetValue(null, ColorTranslator.FromHtml(FARBEN[i, dunkel ? 1 : 2]));
            ZenlaLia.Thema.Dunkel = dunkel;
        }

        // Umfärben aller Flächen zur Laufzeit
        private void SetzeThema(bool dunkel)
        {
            // Recolouring order: palette first, icons if a handle exists, then all controls, the
            // scroll area, the status field and both context menus, whose items are coloured one
            // by one as well.
            SetzeFarben(dunkel);
            if (IsHandleCreated) SetzeSymbole();
            ZenlaLia.Thema.Faerbe(this);
            rollfeld.BackColor = ZenlaLia.Thema.Flaeche;
            if (statusfeld != null) statusfeld.Faerbe();
            rollfeld.Neuzeichnen();
            foreach (ContextMenuStrip m in new ContextMenuStrip[] { menue, menueEingabe })
            {
                m.BackColor = ZenlaLia.Thema.Feld;
                m.ForeColor = ZenlaLia.Thema.Text;
                foreach (ToolStripItem ti in m.Items) { ti.BackColor = ZenlaLia.Thema.Feld; ti.ForeColor = ZenlaLia.Thema.Text; }
            }
            // The native title bar is tinted only in dark mode; light mode passes Color.Empty for
            // both colours.
            if (IsHandleCreated)
                Nativ.Titelleiste(Handle, ZenlaLia.Thema.Dunkel,
                    ZenlaLia.Thema.Dunkel ? ZenlaLia.Thema.Rand : Color.Empty,
                    ZenlaLia.Thema.Dunkel ? ZenlaLia.Thema.Linie : Color.Empty);
            // Open secondary windows are recoloured too; disposed ones are skipped.
            if (einstellungen != null && !einstellungen.IsDisposed) einstellungen.Umfaerben();
            if (hilfe != null && !hilfe.IsDisposed) hilfe.Umfaerben();
            Invalidate(true);
        }
        private Icon symbolKlein, symbolGross;

        private void SetzeSymbole()
        {
            // Both icon fields are passed by reference so Fenstersymbol can replace them; Dispose
            // releases whatever they hold last.
            Fenstersymbol.Setze(this, ref symbolKlein, ref symbolGross);
        }

        internal void OeffneEinstellungen()
        {
            // Zweitfenster offen: es bringt sich statt eines zweiten nach vorn
            if (einstellungen != null && !einstellungen.IsDisposed) { einstellungen.Activate(); return; }
            // The new settings window is shown with this form as owner.
            einstellungen = new Einstellungsfenster(this);
            einstellungen.Show(this);
        }

        /// <summary>
        /// Same decision as Dunkelwahl, but when the design does not change only the settings
        /// window is recoloured instead of the whole form.
        /// </summary>
        internal void WaehleFarbschema(string wert)
        {
            bool dunkel = wert == "dunkel" || (wert != "hell" && SystemDunkel());
            if (dunkel != ZenlaLia.Thema.Dunkel) SetzeThema(dunkel);
            else if (einstellungen != null && !einstellungen.IsDisposed) einstellungen.Umfaerben();
        }

        internal void WaehleSprache(string wert)
        {
            // 'auto' resolves to the system language code; an unchanged code only relabels the
            // settings window.
            string code = wert == "auto" ? Sprache.SystemCode() : wert;
            if (code != Sprache.Code) SetzeSprache(code);
            else if (einstellungen != null && !einstellungen.IsDisposed) einstellungen.Beschrifte();
        }

        internal void UpdateSucheGeaendert()
        {
            // StarteUpdate re-reads the permission after the setting changed; the help window then
            // shows the new state.
            StarteUpdate();
            if (hilfe != null && !hilfe.IsDisposed) hilfe.ZeigeStand();
        }

        internal void OeffneHilfe()
        {
            if (hilfe != null && !hilfe.IsDisposed) { hilfe.Activate(); return; }
            hilfe = new Hilfefenster(this, aufruf);
            hilfe.Show(this);
        }

        // Updatesuche von Hand
        internal bool SucheJetzt()
        {
            // Refuses in Pruefmodus, when update checks are not allowed, or while an earlier
            // search is still running; neuGesucht keeps StarteUpdate from starting another
            // automatic search. Returns whether a search was started.
            if (aufruf != null && aufruf.Pruefmodus) return false;
            if (!Netz.Erlaubt("UpdatePruefung")) return false;
            if (suche != null && !suche.Fertig) return false;
            neuGesucht = true;
            suche = Netz.Starte(typeof(Fenster).Assembly.GetName().Version);
            return true;
        }

        private Label NeuText(Control eltern, string text, string rolle, double px,
            bool fett, bool rechts, double x, double y, double b, double h, AnchorStyles anker)
        {
            // Creates the label, places it in unscaled units through Bau.Platz and adds it to the
            // parent; the anchor decides how it moves when the card is resized.
            Label l = ZenlaLia.Bau.NeuText(text, rolle, px, fett, false, rechts);
            ZenlaLia.Bau.Platz(l, x, y, b, h);
            l.Anchor = anker;
            eltern.Controls.Add(l);
            return l;
        }

        // Modus 0 bindet die Reihe links, 1 dehnt das Feld, 2 bindet sie rechts
        private Reihe NeuReihe(Control eltern, string titel, double x, double y, double lb, double fb, bool fest, int modus)
        {
            // Builds one labelled read-only value field with its copy button and appends the row
            // to alle. Other methods index alle by creation order: 0 name, 1 size, 2 path, 3
            // origin, 4 to 8 version, then six signature rows and five hash rows.
            Reihe r = new Reihe();
            r.Titel = titel;
            // Block starts as the title and is the label Blocktext writes; callers may override
            // it.
            r.Block = titel;
            r.Schild = NeuText(eltern, titel, "schwach", 13, false, false, x, y, lb, FH,
                modus == 2 ? AnchorStyles.Top | AnchorStyles.Right : AnchorStyles.Top | AnchorStyles.Left);
            Textfeld f = ZenlaLia.Bau.NeuFeld(false, fest);
            if (fest) f.Font = ZenlaLia.Thema.Schriftart(14f, false, true);
            f.ReadOnly = true;
            f.Wert = true;
            // The row is stored in Tag so the shared context menu can find it from SourceControl.
            f.Tag = r;
            f.ContextMenuStrip = menue;
            // tab counts up across all rows and buttons, so tab order follows creation order.
            f.TabIndex = tab++;
            ZenlaLia.Bau.Platz(f, x + lb, y, fb, FH);
            f.Anchor = modus == 0 ? AnchorStyles.Top | AnchorStyles.Left
                : modus == 1 ? AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
                : AnchorStyles.Top | AnchorStyles.Right;
            Knopf kopie = ZenlaLia.Bau.NeuKnopf("", "dezent", "kopie");
            kopie.TabIndex = tab++;
            // The copy button is a square FH by FH, placed KN after the field.
            ZenlaLia.Bau.Platz(kopie, x + lb + fb + KN, y, FH, FH);
            // In mode 0 the copy button stays with the left-anchored field; in modes 1 and 2 it
            // follows the right edge.
            kopie.Anchor = modus == 0 ? AnchorStyles.Top | AnchorStyles.Left : AnchorStyles.Top | AnchorStyles.Right;
            kopie.Click += delegate { Kopiere(r); };
            eltern.Controls.Add(f);
            eltern.Controls.Add(kopie);
            r.Feld = f;
            r.Kopie = kopie;
            alle.Add(r);
            return r;
        }

        private Karte NeuKarte(string titel, double x, double y, double b, double h, bool dehnt)
        {
            Karte k = new Karte();
            k.Titel = titel;
            // Each card takes the current TITEL as its title height and stretches horizontally
            // only when dehnt is set.
            k.Titelzeile = (float)TITEL;
            ZenlaLia.Bau.Platz(k, x, y, b, h);
            k.Anchor = AnchorStyles.Top | AnchorStyles.Left | (dehnt ? AnchorStyles.Right : AnchorStyles.None);
            k.TabIndex = tab++;
            return k;
        }

        // Aufbau aller Teile
        private void Baue()
        {
            // Positions below are in unscaled units and pass through Bau.Platz; pw and ph turn the
            // content panel's pixel size back into those units by dividing by sk.
            double sk = ZenlaLia.Thema.Faktor;

            // Kontextmenue der Wertefelder
            menue = new ContextMenuStrip();
            menue.ShowImageMargin = false;
            menue.Renderer = new ToolStripProfessionalRenderer(new ZenlaLia.Menuefarben());
            menue.Items.Add("In die Zwischenablage kopieren").Click += delegate {
                // The copy item acts on whichever value field opened the menu, found through its
                // Tag.
                Control quelle = menue.SourceControl;
                if (quelle != null && quelle.Tag is Reihe) Kopiere((Reihe)quelle.Tag);
            };

            // Kontextmenue im Vergleichsfeld
            menueEingabe = new ContextMenuStrip();
            menueEingabe.ShowImageMargin = false;
            menueEingabe.Renderer = new ToolStripProfessionalRenderer(new ZenlaLia.Menuefarben());
            // The paste item and the button next to the comparison field both go through
            // Einfuegen.
            menueEingabe.Items.Add("Einfügen").Click += delegate { Einfuegen(); };

            // Leiste links
            leiste = new Schriftleiste();
            leiste.Dock = DockStyle.Left;
            leiste.Width = ZenlaLia.Thema.S((float)LEISTE);

            // Inhaltsfläche
            Panel inhalt = new Panel();
            inhalt.Dock = DockStyle.Fill;
            inhalt.Size = new Size(ClientSize.Width - leiste.Width, ClientSize.Height);
            // The fill panel is added before the left bar; WinForms docks the later-added bar
            // first, so the panel fills what remains.
            Controls.Add(inhalt);
            Controls.Add(leiste);

            double pw = inhalt.Width / sk, ph = inhalt.Height / sk;

            // Zahnradknopf unten auf der Leiste
            btnEinstellungen = new Leistenknopf();
            btnEinstellungen.Glyphe = '\uE713';
            btnEinstellungen.Bild = "konfig";
            // The footer plan is needed this early because the gear button is placed from the bar
            // bottom using ZahnradRand.
            Fussplan fussplan = PlaneFuss(FH, SP, BP, KA);
            ZenlaLia.Bau.Platz(btnEinstellungen, (LEISTE - MODUS_HOEHE) / 2, 0,
                MODUS_HOEHE, MODUS_HOEHE);
            // Top is set in pixels from the bar's current height; the bottom anchor keeps the
            // button there when the window grows.
            btnEinstellungen.Top = leiste.ClientSize.Height - ZenlaLia.Thema.S((float)(MODUS_HOEHE + fussplan.ZahnradRand));
            btnEinstellungen.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            leiste.Unten = (float)fussplan.SchriftUnten;
            btnEinstellungen.Click += delegate { OeffneEinstellungen(); };
            leiste.Controls.Add(btnEinstellungen);

            // Modusknöpfe auf der Leiste
            btnEinzeln = new Modusknopf();
            btnEinzeln.Glyphe = '\uE8A5';
            btnEinzeln.Bild = "datei";
            btnEinzeln.Aktiv = true;
            ZenlaLia.Bau.Platz(btnEinzeln, 0, MODUS_OBEN, LEISTE, MODUS_HOEHE);
            btnEinzeln.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            btnStapel = new Modusknopf();
            btnStapel.Glyphe = '\uE762';
            btnStapel.Bild = "stapel";
            // The batch button is locked; pressing it raises Abgewiesen, which only shows a
            // notice.
            btnStapel.Gesperrt = true;
            ZenlaLia.Bau.Platz(btnStapel, 0, MODUS_OBEN + MODUS_TAKT, LEISTE, MODUS_HOEHE);
            btnStapel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            btnStapel.Abgewiesen += delegate { MeldeStapel(); };
            leiste.Controls.Add(btnEinzeln);
            leiste.Controls.Add(btnStapel);

            // Rollfeld über dem Fuss
            rollfeld = new Rollfeld();
            // The scroll area takes the full width and everything above the footer.
            ZenlaLia.Bau.Platz(rollfeld, 0, 0, pw, ph - fussplan.Hoehe);
            rollfeld.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            rollfeld.AutoScroll = true;
            rollfeld.AutoScrollMargin = new Size(0, ZenlaLia.Thema.S(3f));

            // Karten: Datei oben, Version und Signatur nebeneinander, Prüfsummen darunter
            double bk = pw - 2 * R, y = KA;
            // Room for a copy button with a KN gap on each side.
            double kopieRaum = KN + FH + KN;
            // x offset of the Signatur card: the Version card's fixed width 476 plus one card gap.
            double links = 476 + KA;

            // Datei
            double hd = KT + TAKT + FH + PU;
            // hd must equal the first card term in Hoehe.
            kDatei = NeuKarte("Datei", R, y, bk, hd, true);
            // The right column (size, origin) has a 64-unit label and a 260-unit field; dw gives
            // name and path whatever width remains to its left.
            double dr = 260, ds = 64, xRechts = bk - kopieRaum - dr - ds;
            double dw = xRechts - R - FH - KN - FL;
            Reihe rDatei = NeuReihe(kDatei, "Name", IN, KT, 80, dw, false, 1);
            // The name row is exported under the label 'Datei' in Blocktext.
            rDatei.Block = "Datei";
            rDatei.Feld.Font = ZenlaLia.Thema.Schriftart(13.5f, true, false);
            NeuReihe(kDatei, "Größe", xRechts, KT, ds, dr, false, 2);
            NeuReihe(kDatei, "Pfad", IN, KT + TAKT, 80, dw, false, 1);
            rHerkunft = NeuReihe(kDatei, "Herkunft", xRechts, KT + TAKT, ds, dr, false, 2);

            // Version
            y += hd + KA;
            // h equals the second card term in Hoehe: header, five row pitches, a field, the
            // 8-unit gap, the button row and bottom padding.
            double h = KT + 5 * TAKT + FH + 8 + FH + PU;
            kVersion = NeuKarte("Version", R, y, 476, h, false);
            double schildBreite = 132;
            string[] versionen = { "Dateiversion", "Produktname", "Produktversion", "Dateiversion (roh)", "Produktversion (roh)" };
            for (int i = 0; i < versionen.Length; i++)
                NeuReihe(kVersion, versionen[i], IN, KT + i * TAKT, schildBreite, 460 - schildBreite - kopieRaum, false, 0);

            // Signatur
            double ws = bk - links;
            // The Signatur card fills the rest of the row to the right of Version and stretches
            // with the window.
            kSig = NeuKarte("Signatur", R + links, y, ws, h, true);
            schildBreite = 88;
            aussage = new Hinweis();
            aussage.Leiste = false;
            aussage.Stark = true;
            aussage.Punkt = 16f;
            aussage.Font = ZenlaLia.Thema.Schriftart(13.5f, true, false);
            // wa is the value-field width after the indent, the 88-unit label and the copy room.
            double wa = ws - IN - schildBreite - kopieRaum;
            // The verdict line sits just under the card title, to the right of the label column.
            ZenlaLia.Bau.Platz(aussage, IN + schildBreite, TITEL + 1, ws - IN - schildBreite - IN, 24);
            aussage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            kSig.Controls.Add(aussage);

            // Hilfe zur Statusanzeige
            btnHilfe = ZenlaLia.Bau.NeuKnopf("", "dezent", "frage");
            // The help button sits 4 units right of the measured width of the word 'Status',
            // vertically centred on the first row; Breite returns pixels, hence the division by
            // sk.
            ZenlaLia.Bau.Platz(btnHilfe, IN + ZenlaLia.Thema.Breite("Status",
                ZenlaLia.Thema.Schriftart(13f, false, false)) / sk + 4,
                KT + (FH - 22) / 2, 22, 22);
            // Enabled only once a signature result sets hilfeAnker; a click shows the short
            // explanation for 8 s and, when web links are allowed, opens the help page for the
            // anchor.
            btnHilfe.Enabled = false;
            btnHilfe.TabStop = true;
            btnHilfe.TabIndex = tab++;
            btnHilfe.Click += delegate {
                if (kurzdeutung.Length > 0) Melde(kurzdeutung, 8000);
                if (hilfeAnker.Length > 0 && Netz.Erlaubt("Weblinks"))
                    Netz.Oeffne(Netz.Hilfe(hilfeAnker));
            };
            kSig.Controls.Add(btnHilfe);

            // Six signature rows at successive row pitches; sigReihen lets SignaturOffen and
            // ZeigeSignatur reset them together.
            rStatus = NeuReihe(kSig, "Status", IN, KT, schildBreite, wa, false, 1);
            rSignierer = NeuReihe(kSig, "Signierer", IN, KT + TAKT, schildBreite, wa, false, 1);
            rAussteller = NeuReihe(kSig, "Aussteller", IN, KT + 2 * TAKT, schildBreite, wa, false, 1);
            rGueltigBis = NeuReihe(kSig, "Gültig bis", IN, KT + 3 * TAKT, schildBreite, wa, false, 1);
            rSigZeit = NeuReihe(kSig, "Signaturzeit", IN, KT + 4 * TAKT, schildBreite, wa, false, 1);
            rZeitstempel = NeuReihe(kSig, "Zeitstempel", IN, KT + 5 * TAKT, schildBreite, wa, false, 1);
            sigReihen.AddRange(new Reihe[] { rStatus, rSignierer, rAussteller, rGueltigBis, rSigZeit, rZeitstempel });

            // Knopfzeile unter den Signaturreihen
            btnSperrung = ZenlaLia.Bau.NeuKnopf("Sperrstatus online prüfen…",
                "akzentrand", "");
            // The button row lies one field plus 8 units below the sixth row, the same offset the
            // card height h includes.
            ZenlaLia.Bau.Platz(btnSperrung, IN, KT + 5 * TAKT + FH + 8, 190, FH);
            btnSperrung.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            btnSperrung.Enabled = false;
            btnSperrung.TabIndex = tab++;
            btnSperrung.Click += delegate {
                PruefeSperrungOnline();
            };
            kSig.Controls.Add(btnSperrung);

            btnZertifikat = ZenlaLia.Bau.NeuKnopf("Zertifikat anzeigen…",
                "akzentrand", "");
            // Initial placement only; LegeKnopfzeile recomputes both button widths whenever the
            // card is resized.
            ZenlaLia.Bau.Platz(btnZertifikat, IN + schildBreite + wa - 170,
                KT + 5 * TAKT + FH + 8, 170, FH);
            btnZertifikat.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            btnZertifikat.Enabled = false;
            btnZertifikat.TabIndex = tab++;
            btnZertifikat.Click += delegate { ZeigeZertifikat(); };
            kSig.Controls.Add(btnZertifikat);

            // Plakette für EV-Zertifikate neben dem Ablaufdatum
            plakette = new Plakette();
            plakette.Font = ZenlaLia.Thema.Schriftart(12.5f, false, false);
            plakette.Visible = false;
            // Placed over the right end of the 'Gültig bis' field; LegePlakette moves it and
            // narrows the field when it is shown.
            ZenlaLia.Bau.Platz(plakette, IN + schildBreite + wa - 100, KT + 3 * TAKT + 2, 100, FH - 4);
            plakette.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            kSig.Controls.Add(plakette);

            // Button row and badge both depend on the copy buttons' positions, which move with the
            // card width.
            kSig.Resize += delegate { LegeKnopfzeile(); LegePlakette(); };

            // Prüfsummen, Vergleichszeile unter der letzten Reihe
            y += h + KA;
            // h2 equals the third card term in Hoehe, with H512 as the taller height of the SHA512
            // field.
            double h2 = KT + 3 * TAKT + H512 + VG + FH + PU;
            kHash = NeuKarte("Prüfsummen", R, y, bk, h2, true);
            // MD5 and the comparison field share a short width that lines up with the Version
            // card; SHA1 starts at the Signatur card's x, so the first hash row forms two columns.
            double kurzBreite = 476 - kopieRaum - FL;
            double xSha1 = links + IN;
            double langBreite = bk - FL - kopieRaum;
            hashReihen[0] = NeuReihe(kHash, "MD5", IN, KT, 80, kurzBreite, true, 0);
            hashReihen[1] = NeuReihe(kHash, "SHA1", xSha1, KT, 44, bk - xSha1 - 44 - kopieRaum, true, 1);
            hashReihen[2] = NeuReihe(kHash, "SHA256", IN, KT + TAKT, 80, langBreite, true, 1);
            hashReihen[3] = NeuReihe(kHash, "SHA384", IN, KT + 2 * TAKT, 80, langBreite, true, 1);
            hashReihen[4] = NeuReihe(kHash, "SHA512", IN, KT + 3 * TAKT, 80, langBreite, true, 1);
            // The SHA512 field is made H512 high so a full value can be shown on two lines;
            // Einzeilig receives the single-row height FH.
            hashReihen[4].Feld.Height = ZenlaLia.Thema.S((float)H512);
            hashReihen[4].Feld.Einzeilig = ZenlaLia.Thema.S((float)FH);

            // Soll-Ist-Vergleich darunter
            double ly = KT + 3 * TAKT + H512 + VG;
            // The comparison line sits below the SHA512 field at the offset that h2 includes.
            lblVergleich = NeuText(kHash, "Vergleichen", "schwach", 13,
                false, false, IN, ly, 80, FH, AnchorStyles.Top | AnchorStyles.Left);
            txtVergleich = ZenlaLia.Bau.NeuFeld(false, true);
            txtVergleich.Font = ZenlaLia.Thema.Schriftart(14f, false, true);
            txtVergleich.PlatzhalterSchrift = ZenlaLia.Thema.Schriftart(13f, false, false);
            txtVergleich.ContextMenuStrip = menueEingabe;
            txtVergleich.TabIndex = tab++;
            ZenlaLia.Bau.Platz(txtVergleich, FL, ly, kurzBreite, FH);
            // Any edit marks the Soll as typed by clearing sollQuelle, unless setzeSoll shows that
            // the program itself is writing a manifest or sidecar value; the comparison always
            // reruns.
            txtVergleich.TextChanged += delegate {
                if (!setzeSoll) sollQuelle = "";
                Vergleiche();
            };
            btnEin = ZenlaLia.Bau.NeuKnopf("Einfügen", "normal", "");
            btnEin.TabIndex = tab++;
            ZenlaLia.Bau.Platz(btnEin, FL + kurzBreite + KN, ly, 88, FH);
            btnEin.Click += delegate { Einfuegen(); };
            vergleich = new Hinweis();
            vergleich.Leiste = false;
            vergleich.Punkt = 16f;
            // The comparison verdict starts 14 units after the 88-unit paste button and stretches
            // to the card's inner right edge.
            double xVergleich = FL + kurzBreite + KN + 88 + 14;
            ZenlaLia.Bau.Platz(vergleich, xVergleich, ly, bk - xVergleich - IN, FH);
            vergleich.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            kHash.Controls.Add(txtVergleich);
            kHash.Controls.Add(btnEin);
            kHash.Controls.Add(vergleich);

            rollfeld.Controls.Add(kDatei);
            rollfeld.Controls.Add(kVersion);
            rollfeld.Controls.Add(kSig);
            rollfeld.Controls.Add(kHash);

            // Records whether the cards are taller than the scroll area at start; it picks the
            // initial focus and the footer divider.
            rollt = kHash.Bottom > rollfeld.Height;

            // Fuss mit Statuskarte und Knopfband
            fuss = new Karte();
            fuss.Art = 1;
            // The divider shows from the start when the cards overflow; Rollkante keeps it current
            // on resize.
            fuss.Linie = rollt;
            ZenlaLia.Bau.Platz(fuss, 0, ph - fussplan.Hoehe, pw, fussplan.Hoehe);
            fuss.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            kStatus = NeuKarte("Status", R, 0, bk, fussplan.KarteHoehe, true);
            // The title line is offset so that a 24-unit title is vertically centred against the
            // status field.
            kStatus.Titelzeile = (float)(fussplan.FeldOben + (FH - 24) / 2);
            fuss.Controls.Add(kStatus);
            statusfeld = new Statusfeld();
            ZenlaLia.Bau.Platz(statusfeld, FL, fussplan.FeldOben, bk - FL - kopieRaum, FH);
            statusfeld.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            kStatus.Controls.Add(statusfeld);
            balken = new Laufbalken();
            balken.Wert = 0;
            // The progress bar is a 2-unit strip at the bottom of the status field, inset 3 units
            // on each side.
            ZenlaLia.Bau.Platz(balken, 3, FH - 3, bk - FL - kopieRaum - 6, 2);
            balken.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            balken.Visible = false;
            statusfeld.Controls.Add(balken);

            // Texte und Knöpfe
            double aw = 128;
            // Two 128-unit footer buttons with a KN gap; fussRechts reserves their width plus 24
            // units so the update link stops short of them.
            double dx = aw + KN + aw;
            fussRechts = dx + 24;
            lblHaupt = new Hinweis();
            lblHaupt.Leiste = false;
            lblHaupt.Stark = true;
            lblHaupt.Punkt = 16f;
            lblHaupt.Font = ZenlaLia.Thema.Schriftart(13.5f, true, false);
            ZenlaLia.Bau.Platz(lblHaupt, 8, 1, 160, FH - 2);
            lblHaupt.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            statusfeld.Controls.Add(lblHaupt);
            // The starting x of 178 is provisional; LegeFuss moves the text right of lblHaupt once
            // the main text is known.
            lblUnter = NeuText(statusfeld, "", "schwach", 13,
                false, false, 178, 1,
                bk - FL - kopieRaum - 186, FH - 2, AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);

            // Urheberzeile links im Knopfband
            lblRecht = new StillerVerweis();
            lblRecht.UseCompatibleTextRendering = false;
            lblRecht.AutoEllipsis = true;
            lblRecht.UseMnemonic = false;
            lblRecht.BackColor = System.Drawing.Color.Transparent;
            lblRecht.TextAlign = ContentAlignment.MiddleLeft;
            lblRecht.Font = ZenlaLia.Thema.Schriftart(12, false, false);
            ZenlaLia.Bau.Rolle(lblRecht, "leise");
            lblRecht.Text = Urheber();
            ZenlaLia.Bau.Platz(lblRecht, R, fussplan.RechtOben, 320, fussplan.RechtHoehe);
            lblRecht.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            lblRecht.Click += delegate { if (lblRecht.Aktiv && !aufruf.Pruefmodus) Netz.Oeffne(Netz.Startseite()); };
            fuss.Controls.Add(lblRecht);
            lnkNeu = ZenlaLia.Bau.NeuVerweis("", "akzent", 12, false);
            ZenlaLia.Bau.Platz(lnkNeu, R + 332, fussplan.RechtOben, pw - 2 * R - fussRechts - 332, fussplan.RechtHoehe);
            lnkNeu.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lnkNeu.Visible = false;
            // Clicks do nothing until a newer version has been found and stored in gezeigt.
            lnkNeu.Click += delegate { if (gezeigt != null) Netz.Oeffne(Netz.Produktseite("update")); };
            fuss.Controls.Add(lnkNeu);
            btnAbbruch = ZenlaLia.Bau.NeuKnopf("Abbrechen", "normal", "");
            ZenlaLia.Bau.Platz(btnAbbruch, pw - R - aw, fussplan.KnopfOben, aw, FH);
            btnAbbruch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnAbbruch.Enabled = false;
            // One button serves as Abbrechen while hashing and as Neu berechnen or Erneut
            // versuchen afterwards; AbbruchOderNeu decides from the run state.
            btnAbbruch.Click += delegate { AbbruchOderNeu(); };

            btnAlles = ZenlaLia.Bau.NeuKnopf("Alles kopieren", "haupt", "");
            ZenlaLia.Bau.Platz(btnAlles, pw - R - dx, fussplan.KnopfOben, aw, FH);
            btnAlles.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnAlles.Click += delegate { KopiereAlles(); };
            // In the footer the copy-all button comes first in tab order; among the top-level
            // areas the cards come before the footer and the left bar is last.
            btnAlles.TabIndex = 0;
            btnAbbruch.TabIndex = 1;
            fuss.Controls.Add(btnAlles);
            fuss.Controls.Add(btnAbbruch);

            rollfeld.TabIndex = 0;
            fuss.TabIndex = 1;
            leiste.TabIndex = 2;

            btnEinzeln.TabIndex = 0;
            btnStapel.TabIndex = 1;
            btnEinstellungen.TabIndex = 2;

            inhalt.Controls.Add(rollfeld);
            inhalt.Controls.Add(fuss);

            rollfeld.Resize += delegate { Rollkante(); };

            // Texts, footer, button row and badge are laid out once all controls exist; later
            // changes go through the same methods.
            Beschrifte();
            LegeFuss();
            LegeKnopfzeile();
            LegePlakette();
        }

        // Haupttext nach Breite, der Untertext nimmt den Rest
        private void LegeFuss()
        {
            // Gives the main status text its measured width plus 30 px when Art is non-zero or 6
            // px otherwise, at least 40 px, and gives the secondary text everything from 10 px
            // after it to 8 px before the field's right edge.
            if (lblHaupt == null || lblUnter == null || statusfeld == null) return;
            lblHaupt.Left = Thema.S(8);
            int w = Thema.Breite(lblHaupt.Text ?? "", lblHaupt.Font) + Thema.S(lblHaupt.Art != 0 ? 30 : 6);
            lblHaupt.Width = Math.Max(Thema.S(40), w);
            lblUnter.Left = lblHaupt.Right + Thema.S(10);
            lblUnter.Width = Math.Max(Thema.S(20), statusfeld.Width - Thema.S(8) - lblUnter.Left);
        }

        private void ZeigePlakette(string art)
        {
            // Remembers the kind even before the controls exist so LegePlakette and Beschrifte can
            // reapply it; only 'ev' shows the badge and adds a suffix to the copied Gültig bis
            // value.
            plakettenArt = art ?? "";
            if (plakette == null || rGueltigBis == null) return;
            bool ev = plakettenArt == "ev";
            plakette.Visible = ev;
            if (ev) { plakette.Text = Sprache.T("EV-Zertifikat"); plakette.Art = 2;
                plakette.Tipp = Sprache.T("Extended Validation: Identität streng geprüft, Schlüssel in Hardware; für SmartScreen seit 2024 ohne Bedeutung"); }
            rGueltigBis.Blockzusatz = ev ? Sprache.T(" · EV-Zertifikat") : "";
            LegePlakette();
        }

        // Plakette bündig vor der Kopie, das Wertefeld rückt nach links
        private void LegePlakette()
        {
            if (plakette == null || rGueltigBis == null) return;
            // Starts 8 px left of the copy button; with an EV badge the badge is right-aligned
            // there and centred on the field, and the field ends 8 px before it. Example: copy
            // button at 600 px and a 90 px badge place the badge at 502 and end the field at 494.
            int rand = rGueltigBis.Kopie.Left - Thema.S(8);
            if (plakettenArt == "ev")
            {
                int b = plakette.Breite();
                plakette.SetBounds(rand - b, rGueltigBis.Feld.Top + (rGueltigBis.Feld.Height - plakette.Height) / 2, b, plakette.Height);
                rand -= b + Thema.S(8);
            }
            // The field never drops below 40 px wide.
            rGueltigBis.Feld.Width = Math.Max(Thema.S(40), rand - rGueltigBis.Feld.Left);
        }

        // Beide Knöpfe der Signaturkarte teilen sich die Zeile
        private void LegeKnopfzeile()
        {
            if (btnSperrung == null || btnZertifikat == null || rZeitstempel == null) return;
            // Splits the space from 16 px to 8 px left of the last row's copy button into two
            // equal buttons with an 8 px gap, at least 40 px each. Example: copy button at 500 px
            // gives rechts 492 and breite (492 − 16 − 8) / 2 = 234, so the buttons span 16 to 250
            // and 258 to 492.
            int links = Thema.S(16), rechts = rZeitstempel.Kopie.Left - Thema.S(8), abstand = Thema.S(8);
            int breite = Math.Max(Thema.S(40), (rechts - links - abstand) / 2);
            btnSperrung.SetBounds(links, btnSperrung.Top, breite, btnSperrung.Height);
            btnZertifikat.SetBounds(rechts - breite, btnZertifikat.Top, breite, btnZertifikat.Height);
        }

        // Trennlinie am Fuss, sobald das Rollfeld rollt
        private void Rollkante()
        {
            if (fuss == null || rollfeld == null) return;
            // The divider shows when the visible scroll height plus 2 px is less than the scaled
            // height of all cards, which is the full height minus the footer.
            fuss.Linie = (rollfeld.ClientSize.Height + 2
                < Thema.S((float)(Hoehe(luft) - Fusshoehe(luft))));
        }

        private void Beschrifte()
        {
            // Reapplies every visible text through Sprache.T from the German keys kept in rows,
            // cards and knopf; it also refreshes badge, network texts and the settings window and
            // ends with LegeFuss because text widths change.
            kDatei.Titel = Sprache.T("Datei");
            kVersion.Titel = Sprache.T("Version");
            kSig.Titel = Sprache.T("Signatur");
            kHash.Titel = Sprache.T("Prüfsummen");
            foreach (Reihe r in alle)
            {
                r.Schild.Text = Sprache.T(r.Titel);
                tipp.SetToolTip(r.Kopie, Sprache.T("Kopieren"));
                r.Kopie.AccessibleName = Sprache.T("Kopieren: {0}", Sprache.T(r.Titel));
            }
            btnHilfe.AccessibleName = Sprache.T("Was bedeutet dieser Status?");
            BeschrifteZertifikat();
            btnSperrung.Text = Sprache.T("Sperrstatus online prüfen…");
            btnSperrung.AccessibleName = btnSperrung.Text;
            BeschrifteSperrung();
            lblVergleich.Text = Sprache.T("Vergleichen");
            txtVergleich.Platzhalter = Sprache.T("Prüfsumme hier einfügen");
            btnEin.Text = Sprache.T("Einfügen");
            tipp.SetToolTip(btnEin, Sprache.T("Aus der Zwischenablage"));
            btnAlles.Text = Sprache.T("Alles kopieren");
            // knopf holds the German key of the current footer button label, so the button keeps
            // its role across language changes.
            btnAbbruch.Text = Sprache.T(knopf);
            menue.Items[0].Text = Sprache.T("In die Zwischenablage kopieren");
            menueEingabe.Items[0].Text = Sprache.T("Einfügen");
            btnEinstellungen.Tipp = Sprache.T("Einstellungen (Strg+,)");
            btnEinstellungen.Erklaerung = Sprache.T("Sprache, Design und Updatesuche");
            btnEinzeln.Tipp = Sprache.T("Einzelne Datei (Strg+1)");
            btnEinzeln.Erklaerung = Sprache.T("Aktiver Modus: eine Datei mit Eigenschaften, Signatur und Prüfsummen");
            btnStapel.Tipp = Sprache.T("Stapelverarbeitung (Strg+2)");
            btnStapel.Erklaerung = Sprache.T("In Vorbereitung: mehrere Dateien in einer Liste prüfen");
            kStatus.Titel = Sprache.T("Status");
            ZeigePlakette(plakettenArt);
            BeschrifteNetz();
            if (einstellungen != null && !einstellungen.IsDisposed) einstellungen.Beschrifte();
            LegeFuss();
        }

        // Im Prüfmodus nicht aktivieren
        protected override bool ShowWithoutActivation
        {
            // The window is shown without taking focus only in Pruefmodus.
            get { return aufruf != null && aufruf.Pruefmodus; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams p = base.CreateParams;
                // The extra extended style bit is added only in Pruefmodus, alongside
                // ShowWithoutActivation.
                if (aufruf != null && aufruf.Pruefmodus)
                {
                    p.ExStyle |= 0x8000000;
                }
                return p;
            }
        }

        private void NachHinten()
        {
            // Acts only in Pruefmodus and only once a handle exists; it is repeated at handle
            // creation, load and first show.
            if (!aufruf.Pruefmodus || !IsHandleCreated)
                return;
            Nativ.SetWindowPos(Handle, new IntPtr(1), 0, 0, 0, 0, 0x0013);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // Title bar colours and icons need a window handle, so they are applied here;
            // SetzeThema repeats them on later design changes.
            base.OnHandleCreated(e);
            Nativ.Titelleiste(Handle, ZenlaLia.Thema.Dunkel,
                ZenlaLia.Thema.Dunkel ? ZenlaLia.Thema.Rand : Color.Empty,
                ZenlaLia.Thema.Dunkel ? ZenlaLia.Thema.Linie : Color.Empty);
            SetzeSymbole();
            NachHinten();
        }

        protected override void OnLoad(EventArgs e)
        {
            // The first check starts on load with erste set, which makes the pre-pass resolve the
            // path from the call; the timer starts afterwards so its ticks see the new Pruefung.
            base.OnLoad(e);
            NachHinten();
            StartePruefung(true);
            takt.Start();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // zeitFenster records when the window first appeared, for the check-mode report; the
            // update check starts only once the window is visible.
            zeitFenster = Programm.Sek();
            StarteUpdate();
            NachHinten();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape closes, Ctrl+comma opens settings and F1 help; Ctrl+1 is consumed without
            // action because single-file mode is already active, and Ctrl+2 only reports that
            // batch mode is not available.
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            if (keyData == (Keys.Control | Keys.Oemcomma))
            {
                OeffneEinstellungen();
                return true;
            }
            if (keyData == Keys.F1)
            {
                OeffneHilfe();
                return true;
            }
            if (keyData == (Keys.Control | Keys.D1))
            {
                return true;
            }
            if (keyData == (Keys.Control | Keys.D2))
            {
                MeldeStapel();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A running hash run is cancelled and the timer stopped before the current Pruefung is
            // released.
            if (lauf != null) lauf.Abbrechen();
            if (takt != null) takt.Stop();
            GibFrei();
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            // Timer, tooltip and both menus are disposed before the base form; the two icons are
            // released only after base.Dispose has run.
            if (disposing)
            {
                if (takt != null) { takt.Dispose(); takt = null; }
                if (tipp != null) { tipp.Dispose(); tipp = null; }
                foreach (ContextMenuStrip m in new ContextMenuStrip[] { menue, menueEingabe })
                    if (m != null) m.Dispose();
                menue = null;
                menueEingabe = null;
            }
            base.Dispose(disposing);
            if (disposing)
            {
                if (symbolKlein != null) { symbolKlein.Dispose(); symbolKlein = null; }
                if (symbolGross != null) { symbolGross.Dispose(); symbolGross = null; }
            }
        }

        private readonly Aufruf aufruf;
        private string pfad = "";
        /// <summary>
        /// zugriff is the path form used for file access, from Pfade.Zugriff, while pfad is the
        /// form shown to the user.
        /// </summary>
        private string zugriff = "";
        /// <summary>
        /// Set once the pre-pass found an openable file; hash, signature and most Takt steps wait
        /// for it.
        /// </summary>
        private bool pfadOk;
        /// <summary>
        /// Pre-pass message and detail, kept as German keys so they can be translated again.
        /// </summary>
        private string startMeldung = "";
        private string startUnter = "";
        private bool rollt;
        private Schriftleiste leiste;
        private Leistenknopf btnEinstellungen;
        private Rollfeld rollfeld;
        private Karte fuss;
        private Modusknopf btnEinzeln, btnStapel;
        private double fussRechts;
        private Karte kStatus;
        private Statusfeld statusfeld;
        private Plakette plakette;
        private string plakettenArt = "";
        private Einstellungsfenster einstellungen;
        private Karte kDatei, kVersion, kSig, kHash;
        private Laufbalken balken;
        private Hinweis lblHaupt;
        private Label lblUnter, lblVergleich;
        private Knopf btnAlles, btnAbbruch, btnEin;
        private Hinweis aussage, vergleich;
        private Textfeld txtVergleich;
        private ContextMenuStrip menue, menueEingabe;
        private Verweis lnkNeu;
        private StillerVerweis lblRecht;
        private Knopf btnHilfe;
        /// <summary>
        /// kurzdeutung is the translated one-line explanation behind the help button, built from
        /// kurzStatus and kurzFall; stelle is the shown timestamp authority and sperrfall the
        /// combined revocation case.
        /// </summary>
        private string kurzdeutung = "", kurzStatus = "", kurzFall = "", stelle = "", sperrfall = "";
        private Knopf btnZertifikat;
        /// <summary>
        /// German key saying why the certificate button is off; empty while it is on.
        /// </summary>
        private string zertGrund = "Kein Zertifikat in der Datei";
        private string[] signaturzeilen = new string[0];
        /// <summary>
        /// dialogOffen blocks a second certificate dialog while one is open; zertKatalog marks a
        /// catalog certificate for the tooltip.
        /// </summary>
        private bool zertKatalog, dialogOffen;
        private byte[] zertRoh;
        private byte[][] zertKette;
        /// <summary>
        /// The certificate set whose detail lines Blocktext appends after the timestamp row.
        /// </summary>
        private Zertifikatsatz satzGezeigt;
        // Sperrpruefung online: auf eigenem Faden, Fenster bleibt frei
        private Knopf btnSperrung;
        private Thread sperrThread;
        /// <summary>
        /// uhr time in ms after which a pending online check is given up.
        /// </summary>
        private long sperrBis;
        /// <summary>
        /// The Vertrauen shown when the online check began; its result is applied only while this
        /// is still pruefung.Vt.
        /// </summary>
        private Vertrauen sperrZiel;
        // Die Online-Prüfung arbeitet auf einer Kopie; ihr Fehler steht im einzigen Feld von sperrFehler.
        private Vertrauen sperrKopie;
        private string[] sperrFehler;
        /// <summary>
        /// A running update search; Takt polls Fertig and then shows the result.
        /// </summary>
        private Netz.Suche suche;
        /// <summary>
        /// The newer version found, or null; it controls whether the update link is shown and
        /// clickable.
        /// </summary>
        private Netz.Stand gezeigt;
        /// <summary>
        /// Set once any search was started, by hand or automatically, so StarteUpdate starts no
        /// second one.
        /// </summary>
        private bool neuGesucht;
        /// <summary>
        /// Help page anchor for the current verdict; empty keeps the help link from opening.
        /// </summary>
        private string hilfeAnker = "";
        private Hilfefenster hilfe;
        /// <summary>
        /// True only while the program writes into the comparison field; sollQuelle is 'Manifest',
        /// 'Beilage' or empty for a typed value.
        /// </summary>
        private bool setzeSoll = false;
        private string sollQuelle = "";
        private ToolTip tipp;
        private readonly List<Reihe> alle = new List<Reihe>();
        private readonly List<Reihe> sigReihen = new List<Reihe>();
        /// <summary>
        /// The five hash rows in the order of VERFAHREN and LAENGEN.
        /// </summary>
        private readonly Reihe[] hashReihen = new Reihe[5];
        private Reihe rStatus, rSignierer, rAussteller, rSigZeit, rGueltigBis, rZeitstempel, rHerkunft;
        private System.Windows.Forms.Timer takt;
        private HashLauf lauf;
        private bool hashGezeigt;
        /// <summary>
        /// uhr runs for the window's lifetime and times messages, speed samples and the online
        /// timeout; laufUhr measures only the current hash run.
        /// </summary>
        private readonly Stopwatch uhr = Stopwatch.StartNew();
        private readonly Stopwatch laufUhr = new Stopwatch();
        /// <summary>
        /// Recent samples of elapsed ms and bytes read, for the speed estimate.
        /// </summary>
        private readonly Queue<long[]> proben = new Queue<long[]>();
        /// <summary>
        /// unter is the secondary text shown when no timed message is active; meldung overrides it
        /// until meldungBis; knopf is the footer button's German key.
        /// </summary>
        private string unter = "", meldung = "", knopf = "Abbrechen";
        private long meldungBis;
        /// <summary>
        /// unterWarn draws the secondary text in the warning role; neuErlaubt lets the footer
        /// button start a new check.
        /// </summary>
        private bool unterWarn, neuErlaubt;
        /// <summary>
        /// Stored as delegates so SetzeSprache and Blocktext can produce these texts again in the
        /// current language.
        /// </summary>
        private Func<string> haupt, unterText, warnung;
        /// <summary>
        /// File size in bytes, −1 until the pre-pass reports one; SetzeSprache reformats it.
        /// </summary>
        private long groesse = -1;

        // Stand einer Prüfung; die Hintergrundfäden füllen ihn
        internal class Pruefung
        {
            /// <summary>
            /// Written by the pre-pass thread and read by Takt on the UI thread, hence volatile.
            /// </summary>
            public volatile bool VorFertig;
            public Dateistand Stand;
            public string[] Version;
            /// <summary>
            /// Sig and Vt are written last by their threads, after the timing fields, so a non-null
            /// value means that thread has finished.
            /// </summary>
            public volatile Signatur Sig;
            public volatile Vertrauen Vt;
            public Signatur KatSig;
            public Herkunft Herkunft;
            public Sidecar.Fund Beilage;
            public string Pfad = "", Zugriff = "", Meldung = "", Unter = "";
            public double ZeitSignatur = -1, ZeitStatus = -1;
            private readonly object schloss = new object();
            /// <summary>
            /// Set once the window no longer uses this check.
            /// </summary>
            private bool verfallen;

            /// <summary>
            /// Called by the pre-pass when it ends. Together with Verfalle, under the same lock,
            /// the Dateistand is disposed only after both the pre-pass has finished and the check
            /// has been dropped, by whichever of the two calls comes later.
            /// </summary>
            public void Fertig()
            {
                bool gesperrt = false;
                try
                {
                    // Passing the flag by reference lets finally call Exit only if the lock was
                    // actually taken.
                    Monitor.Enter(schloss, ref gesperrt);
                    VorFertig = true;
                    if (verfallen && Stand != null) Stand.Dispose();
                }
                finally { if (gesperrt) Monitor.Exit(schloss); }
            }

            public void Verfalle()
            {
                bool gesperrt = false;
                try
                {
                    Monitor.Enter(schloss, ref gesperrt);
                    verfallen = true;
                    if (VorFertig && Stand != null) Stand.Dispose();
                }
                finally { if (gesperrt) Monitor.Exit(schloss); }
            }
        }

        /// <summary>
        /// The current check; StartePruefung replaces it, and older threads keep writing only into
        /// the object they captured.
        /// </summary>
        private Pruefung pruefung;
        /// <summary>
        /// vorGezeigt: pre-pass result shown; sigDa: signature shown; wiederholt: the check came
        /// from a drop or rerun rather than the launch.
        /// </summary>
        private bool vorGezeigt, sigDa, wiederholt;
        /// <summary>
        /// Seconds from Programm.Sek for the check-mode report; −1 until set.
        /// </summary>
        private double zeitFenster = -1, zeitFertig = -1;
        /// <summary>
        /// Stops Pruefschritt after report and screenshot have been written.
        /// </summary>
        private bool erledigt;
        /// <summary>
        /// Running counter for TabIndex while Baue creates controls.
        /// </summary>
        private int tab = 0;

        private void StarteUpdate()
        {
            // Never in Pruefmodus; with updates disallowed the link is hidden.
            if (aufruf != null && aufruf.Pruefmodus) return;
            if (!Netz.Erlaubt("UpdatePruefung")) { ZeigeNeu(null); return; }
            Version eigene = typeof(Fenster).Assembly.GetName().Version;
            // A newer version already known to Netz is shown at once; an automatic search starts
            // only when Netz.Faellig says it is due, and at most once per window.
            ZeigeNeu(Netz.Bekannt(eigene));
            if (!neuGesucht && Netz.Faellig())
            {
                neuGesucht = true;
                suche = Netz.Starte(eigene);
            }
        }

        private void ZeigeNeu(Netz.Stand fund)
        {
            gezeigt = fund;
            // The link is visible only when a newer version was found.
            lnkNeu.Visible = fund != null;
            BeschrifteNetz();
        }

        private void BeschrifteNetz()
        {
            bool weblinks = Netz.Erlaubt("Weblinks");
            if (gezeigt != null) lnkNeu.Text = Sprache.T("Neue Version {0} verfügbar", gezeigt.Version);
            lnkNeu.Aktiv = weblinks;
            lnkNeu.Tipp = weblinks ? Sprache.T("Öffnet die Download-Seite auf www.ixretor.de") : "";
            lblRecht.Aktiv = weblinks;
            lblRecht.Tipp = weblinks ? Sprache.T("Öffnet www.ixretor.de") : "";
            lblRecht.AccessibleDescription = lblRecht.Tipp;
            btnHilfe.Visible = true;
            BeschrifteHilfe();
            if (hilfe != null && !hilfe.IsDisposed) hilfe.Beschrifte();
        }

        private void Deute(string status, string fall)
        {
            // Keeps the status and revocation case for the help button and rebuilds its
            // explanation.
            kurzStatus = status;
            kurzFall = fall;
            BeschrifteHilfe();
        }

        private void BeschrifteHilfe()
        {
            kurzdeutung = Kurzdeutung(kurzStatus, kurzFall);
            btnHilfe.AccessibleDescription = kurzdeutung;
            string tipp = kurzdeutung;
            // The tooltip adds the help-page hint only when web links are allowed; the accessible
            // description keeps only the explanation.
            if (Netz.Erlaubt("Weblinks"))
                tipp += (tipp.Length > 0 ? " · " : "") + Sprache.T("mit Klick auch die Hilfe auf www.ixretor.de");
            this.tipp.SetToolTip(btnHilfe, tipp);
        }

        private void SetzeSprache(string code)
        {
            // Switches language and redraws everything built from German keys: labels, size,
            // placeholders, signature verdict, origin and the stored main and secondary texts,
            // then reruns the comparison. When Sprache.Setze returns false nothing changes.
            if (!Sprache.Setze(code)) return;
            Beschrifte();
            if (groesse >= 0) ZeigeGroesse(groesse);
            // Placeholders are translated again from the key each row remembered in Platz.
            foreach (Reihe r in alle) Platz(r, r.Platz, r.PlatzImBlock);
            // With the signature shown the verdict is rebuilt; while it is pending only the 'being
            // checked' text is refreshed.
            if (pfadOk && sigDa) ZeigeSignatur();
            else if (pfadOk) Aussage(1, Sprache.T("wird geprüft…"));
            if (pfadOk && pruefung != null) ZeigeHerkunft(pruefung.Herkunft);
            if (haupt != null) { lblHaupt.Text = haupt(); LegeFuss(); }
            if (unterText != null) unter = unterText();
            Vergleiche();
            Invalidate(true);
        }

        private void Platz(Reihe r, string deutsch, bool imBlock)
        {
            // Sets a row's placeholder from a German key. When imBlock, the translated text in
            // brackets without any ellipsis becomes Fehlt, which Blocktext writes for an empty
            // value; e.g. 'wird berechnet…' becomes '(wird berechnet)' in German.
            r.Platz = deutsch ?? "";
            r.PlatzImBlock = imBlock;
            string text = Sprache.T(r.Platz);
            r.Feld.Platzhalter = text;
            r.Fehlt = imBlock && text.Length > 0 ? "(" + text.Replace("…", "") + ")" : "";
        }

        private void Haupt(Func<string> text)
        {
            Haupt(0, text);
        }
        private void Haupt(int art, Func<string> text)
        {
            // Keeps the delegate so the text can be rebuilt later, sets the style and relays out
            // the footer because the width changes.
            haupt = text;
            lblHaupt.Art = art;
            lblHaupt.Text = text();
            LegeFuss();
        }

        private void Unter(Func<string> text)
        {
            // Stores the delegate and its current text; Takt copies unter into the label on each
            // tick unless a timed message is showing.
            unterText = text;
            unter = text();
        }

        private void FussKnopf(string deutsch, bool an)
        {
            // Remembers the German label so Beschrifte can translate it again.
            knopf = deutsch;
            btnAbbruch.Text = Sprache.T(deutsch);
            btnAbbruch.Enabled = an;
        }

        private static string Laufzeittext(TimeSpan t)
        {
            // Hours are not wrapped at 24: 26 h 5 min 7 s prints as 26:05:07.
            return Sprache.T("Laufzeit {0}", ((int)t.TotalHours).ToString("00") + ":"
                + t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00"));
        }

        private void Setze(Reihe r, string text)
        {
            // The value passes through Sichtbar first, so the field, its tooltip and the copied
            // Wert agree.
            r.Wert = Sichtbar(text);
            r.Feld.Text = r.Wert;
            tipp.SetToolTip(r.Feld, r.Wert);
        }

        // Steuer- und Formatzeichen sichtbar machen
        internal static string Sichtbar(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            StringBuilder b = null;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                UnicodeCategory k = char.GetUnicodeCategory(c);
                bool zeichen = k == UnicodeCategory.Control || k == UnicodeCategory.Format || k == UnicodeCategory.LineSeparator || k == UnicodeCategory.ParagraphSeparator;
                if (!zeichen) { if (b != null) b.Append(c); continue; }
                if (b == null) b = new StringBuilder(s, 0, i, s.Length + 16);
                if (c == '\r') b.Append("\\r");
                else if (c == '\n') b.Append("\\n");
                else if (c == '\t') b.Append("\\t");
                else b.Append("\\u").Append(((int)c).ToString("X4", INV));
            }
            return b == null ? s : b.ToString();
        }

        internal static string Kurzdeutung(string status, string sperrlage)
        {
            // For a valid status a known revocation case takes precedence; other cases fall
            // through to the plain status text, and an unknown status gives an empty string,
            // leaving the help tooltip without explanation.
            if (status == "Valid" && !string.IsNullOrEmpty(sperrlage))
                switch (sperrlage)
                {
                    case "nein": return Sprache.T("Laut lokaler Sperrliste nicht widerrufen.");
                    case "unbekannt": return Sprache.T("Sperrlage unbekannt: ohne Netz normal, Windows prüft beim Start selbst.");
                    case "nichtpruefbar": return Sprache.T("Sperrlage nicht prüfbar: das Zertifikat nennt keine Sperrliste.");
                    case "gesperrt": return Sprache.T("Zertifikat widerrufen: die Signatur ist nicht mehr vertrauenswürdig.");
                    case "inzwischen": return Sprache.T("Zertifikat nach der Signatur widerrufen: Vorsicht bei dieser Datei.");
                }
            switch (status)
            {
                case "Valid": return Sprache.T("Gültig: Inhalt unverändert, Zertifikatskette vertrauenswürdig.");
                case "NotSigned": return Sprache.T("Keine Signatur: Herkunft nicht belegt, nicht zwingend schädlich.");
                case "HashMismatch": return Sprache.T("Inhalt nach dem Signieren verändert: nicht ausführen.");
                case "NotTrusted": return Sprache.T("Zertifikat auf diesem Rechner ausdrücklich nicht vertrauenswürdig.");
                case "NotSupportedFileFormat": return Sprache.T("Dateityp ohne Signaturformat: eine Signatur ist hier nicht möglich.");
                case "Incompatible": return Sprache.T("Signaturverfahren wird von diesem Windows nicht unterstützt.");
                case "UnknownError": return Sprache.T("Nicht prüfbar: Kette unvollständig, abgelaufen oder Wurzel unbekannt.");
            }
            return "";
        }

        private void ZeigeHerkunft(Herkunft h)
        {
            string hinweis = Sprache.T("Windows warnt bei neuen Dateien aus dem Internet; das sagt nichts über Signatur und Inhalt");
            rHerkunft.Feld.AccessibleDescription = hinweis;
            // Without a marked origin the field stays empty with 'nicht gekennzeichnet' as
            // bracketed placeholder for the block text; otherwise it shows the zone word and, if
            // known, the host. Both cases append the general hint to the tooltip.
            if (h == null || !h.Gekennzeichnet)
            {
                Setze(rHerkunft, "");
                Platz(rHerkunft, "nicht gekennzeichnet", true);
                this.tipp.SetToolTip(rHerkunft.Feld, Sprache.T("Ohne Kennzeichnung: nicht aus dem Internet geladen, von einer Freigabe, von FAT/exFAT oder entpackt – oder die Kennzeichnung ist entfernt (Zulassen)") + " · " + hinweis);
                return;
            }
            Platz(rHerkunft, "", false);
            Setze(rHerkunft, Sprache.T(Herkunft.Wort(h.Zone)) + (h.Host.Length > 0 ? " · " + h.Host : ""));
            this.tipp.SetToolTip(rHerkunft.Feld, (h.Tipp.Length > 0 ? Sichtbar(h.Tipp) + " · " : "") + hinweis);
        }

        // Im Prüfmodus vorgegebene Sperrlage
        private static void GestellteSperrlage(Vertrauen v, string wert)
        {
            // Only for a valid status: overwrites the revocation fields with fixed values relative
            // to now so each case can be displayed. 'inzwischen' gives 'nein' at signing and
            // 'gesperrt' today, which Sperrfall turns into the 'inzwischen' case; 'unpruefbar'
            // maps to 'nichtpruefbar'.
            if (v.Status != "Valid") return;
            DateTime jetzt = DateTime.Now;
            switch (wert)
            {
                case "nein":
                    v.Sperrlage = v.SperrlageHeute = "nein";
                    v.SperrlisteVon = jetzt.AddDays(-1);
                    v.SperrlisteBis = jetzt.AddDays(6);
                    break;
                case "unbekannt":
                case "unpruefbar":
                    v.Sperrlage = v.SperrlageHeute = wert == "unpruefbar" ? "nichtpruefbar" : "unbekannt";
                    break;
                case "gesperrt":
                    v.Sperrlage = v.SperrlageHeute = "gesperrt";
                    v.SperrlisteVon = jetzt.AddDays(-1);
                    v.WiderrufDatum = jetzt.AddDays(-3);
                    break;
                case "inzwischen":
                    v.Sperrlage = "nein";
                    v.SperrlageHeute = "gesperrt";
                    v.SperrlisteVon = jetzt.AddDays(-1);
                    v.WiderrufDatum = jetzt.AddDays(-3);
                    break;
            }
        }

        private void ZeigePfad()
        {
            if (pfad.Length == 0) return;
            // Trailing slashes are trimmed so a folder path still yields its last segment; an
            // exception from GetFileName leaves the name row as it was.
            try { Setze(alle[0], Path.GetFileName(pfad.TrimEnd('\\', '/'))); } catch { }
            Setze(alle[2], pfad);
        }

        private static string Sauber(string s)
        {
            // Null-safe trim for the version strings.
            return s == null ? "" : s.Trim();
        }

        // Versionsangaben der Datei
        internal static string[] LiesVersion(string zugriff)
        {
            string[] wert = { "", "", "", "", "" };
            // Throws for a missing file; Vorlauf catches this.
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(zugriff);
            wert[0] = Sauber(info.FileVersion);
            wert[1] = Sauber(info.ProductName);
            wert[2] = Sauber(info.ProductVersion);
            bool gefuellt = info.FileVersion != null || info.ProductVersion != null || info.FileMajorPart != 0 || info.FileMinorPart != 0 || info.FileBuildPart != 0 || info.FilePrivatePart != 0
                            || info.ProductMajorPart != 0 || info.ProductMinorPart != 0 || info.ProductBuildPart != 0 || info.ProductPrivatePart != 0;
            if (gefuellt)
            {
                wert[3] = info.FileMajorPart + "." + info.FileMinorPart + "." + info.FileBuildPart + "." + info.FilePrivatePart;
                wert[4] = info.ProductMajorPart + "." + info.ProductMinorPart + "." + info.ProductBuildPart + "." + info.ProductPrivatePart;
            }
            return wert;
        }

        private void SignaturOffen()
        {
            // Signature rows show 'wird geprüft…' until ZeigeSignatur replaces them.
            foreach (Reihe r in sigReihen)
            {
                Setze(r, "");
                Platz(r, "wird geprüft…", true);
            }
            aussage.Art = 1;
            aussage.Text = Sprache.T("wird geprüft…");
            tipp.SetToolTip(aussage, "");
        }

        private void ZeigeGroesse(long n)
        {
            groesse = n;
            // The field shows the localized byte count and, from 1024 bytes on, a rounded size;
            // Wert keeps invariant digits, so copying gives the plain number. Example: 1536 bytes
            // displays 1,536 Byte (1.50 KB) with English number formatting and copies 1536.
            alle[1].Feld.Text = n.ToString("N0", Sprache.Zahlen) + " " + Sprache.T("Byte")
                + (n >= 1024 ? " (" + Menge(n, 2) + ")" : "");
            alle[1].Wert = n.ToString(INV);
        }

        private static string Menge(double v, int dez)
        {
            // Divides by 1024 up to TB. dez fixes the decimals; −1 picks one decimal from GB
            // upward and none below, and plain bytes never get any. Example: 5,368,709,120 with −1
            // gives 5.0 GB, and 1,500,000 gives 1 MB.
            string[] einheit = { Sprache.T("Byte"), "KB", "MB", "GB", "TB" };
            int i = 0;
            while (v >= 1024 && i < einheit.Length - 1) { v /= 1024; i++; }
            int nk = dez >= 0 ? dez : (i >= 3 ? 1 : 0);
            if (i == 0) nk = 0;
            return v.ToString("N" + nk, Sprache.Zahlen) + " " + einheit[i];
        }

        private void StartePruefung(bool erste)
        {
            // Releases the old check, installs a fresh Pruefung and resets rows, hashes, verdict,
            // help, certificate and badge before starting the pre-pass thread; results come back
            // only through Takt polling VorFertig.
            GibFrei();
            Pruefung p = new Pruefung();
            pruefung = p;
            wiederholt = !erste;
            vorGezeigt = false; sigDa = false; hashGezeigt = false; pfadOk = false;
            lauf = null; warnung = null; neuErlaubt = false; unterWarn = false;
            startMeldung = ""; startUnter = "";
            groesse = -1;
            // Rows 0 (name) and 2 (path) keep their text because ZeigePfad may just have set them;
            // only the path placeholder is reset.
            for (int i = 1; i < alle.Count; i++) { if (i != 2) { Setze(alle[i], ""); Platz(alle[i], "", false); } }
            Platz(alle[2], "", false);
            alle[2].Feld.PlatzhalterBetont = false;
            kDatei.Betont = false;
            // Copy and comparison controls are re-enabled; ZeigeVorlauf disables them again when
            // no file was given at all.
            btnAlles.Enabled = txtVergleich.Enabled = btnEin.Enabled = true;
            LeereHash("");
            aussage.Art = 0; aussage.Text = ""; tipp.SetToolTip(aussage, "");
            hilfeAnker = ""; btnHilfe.Enabled = false;
            Deute("", "");
            stelle = ""; sperrfall = "";
            zertRoh = null; zertKette = null;
            SperreZertifikat("Kein Zertifikat in der Datei");
            satzGezeigt = null;
            signaturzeilen = new string[0];
            btnSperrung.Enabled = false;
            ZeigePlakette("");
            // ein Soll, das aus Manifest oder Beilage stammt, verschwindet bei
            // jeder neuen Datei; eingegebene Sollwerte bleiben.
            if (sollQuelle == "Manifest" || sollQuelle == "Beilage") { setzeSoll = true; try { sollQuelle = ""; txtVergleich.Text = ""; } finally { setzeSoll = false; } }

            // Until the pre-pass reports, the status reads 'opening', the footer button is
            // disabled and the progress bar hidden.
            Haupt(delegate { return Sprache.T("Datei wird geöffnet…"); });
            Unter(delegate { return ""; });
            balken.Visible = false;
            FussKnopf("Abbrechen", false);
            Vergleiche();

            // ziel is handed to the thread, but on the first check Vorlauf replaces it with the
            // path resolved from the call.
            string ziel = pfad;
            // The pre-pass captures its own Pruefung object and path; a newer check replaces pruefung
            // and leaves the old thread to write only into its own object.
            new Thread(delegate () { Vorlauf(p, erste, ziel); }) { IsBackground = true }.Start();
        }

        // Vorlauf im Hintergrund: Pfad, Dateistand, Version, Herkunft und Beilage
        private void Vorlauf(Pruefung p, bool erste, string roh)
        {
            try
            {
                // Runs on a background thread and writes only into p; a text in p.Meldung signals
                // failure, and Fertig in finally marks p done even after an exception.
                if (erste) roh = aufruf.Aufloesen();
                if (roh.Length == 0) { p.Meldung = "Keine Datei angegeben."; return; }
                string anzeige = roh;
                // If GetFullPath fails, the raw text is kept for display.
                try { anzeige = Path.GetFullPath(roh); } catch { }
                p.Pfad = anzeige;
                p.Zugriff = Pfade.Zugriff(anzeige);

                // A directory and a missing file are both reported with the full path as detail.
                if (Directory.Exists(p.Zugriff)) { p.Meldung = "Das ist ein Ordner, keine Datei."; p.Unter = anzeige; return; }
                if (!File.Exists(p.Zugriff)) { p.Meldung = "Datei nicht gefunden."; p.Unter = anzeige; return; }

                p.Stand = Dateistand.Oeffne(p.Zugriff);
                // Version, origin and sidecar are read only when the file opened without error.
                if (p.Stand.Fehler.Length == 0)
                {
                    try { p.Version = LiesVersion(p.Stand.Pfad); } catch { }
                    // If the path no longer leads to the same file as the opened state, the
                    // version data is dropped because it could describe another file.
                    if (!p.Stand.Derselbe(p.Stand.Pfad)) p.Version = null;
                    p.Herkunft = Herkunft.LiesStrom(p.Stand.Pfad);
                    p.Beilage = Sidecar.Suche(p.Zugriff, p.Stand);
                }
            }
            catch (Exception e)
            {
                p.Meldung = "Datei nicht lesbar.";
                p.Unter = Fehlertext.Zu(e);
            }
            finally { p.Fertig(); }
        }

        private void ZeigeVorlauf()
        {
            // Runs at most once per check on the UI thread. On failure it shows the message, plain
            // with a drop invitation when no path was given, error style otherwise, and stops; on
            // success it fills version rows, size and origin and starts hashing and the signature
            // check.
            Pruefung p = pruefung;
            if (p.Pfad.Length > 0) { pfad = p.Pfad; zugriff = p.Zugriff; ZeigePfad(); }
            if (p.Meldung.Length > 0)
            {
                startMeldung = p.Meldung; startUnter = p.Unter;
                // True only for a launch without any file.
                bool keinPfad = p.Pfad.Length == 0 && p.Unter.Length == 0;
                Haupt(keinPfad ? 0 : 4, delegate { return Sprache.T(startMeldung); });
                if (keinPfad)
                {
                    kDatei.Betont = true;
                    alle[2].Feld.PlatzhalterBetont = true;
                    Platz(alle[2], "Datei hierher ziehen", false);
                    btnAlles.Enabled = txtVergleich.Enabled = btnEin.Enabled = false;
                    Unter(delegate { return Sprache.T("Datei auf dieses Fenster ziehen oder über das Kontextmenü im Explorer aufrufen."); });
                }
                else Unter(delegate { return Sprache.T(startUnter); });
                // After a drop or rerun a failed pre-pass can be retried with the footer button;
                // at launch it cannot.
                if (wiederholt) { FussKnopf("Neu berechnen", true); neuErlaubt = true; }
                Vergleiche();
                return;
            }

            pfadOk = true;
            // Rows 4 to 8 are the five version rows, filled in the order LiesVersion returns.
            for (int i = 4; i <= 8; i++)
            {
                Platz(alle[i], "keine Angabe", false);
                if (p.Version != null) Setze(alle[i], p.Version[i - 4]);
            }
            if (p.Stand.Fehler.Length == 0) ZeigeGroesse(p.Stand.Laenge);
            else Platz(alle[1], "nicht lesbar", true);

            ZeigeHerkunft(p.Herkunft);

            StarteHash();
            StarteSignatur();
        }

        private void GibFrei()
        {
            Pruefung alt = pruefung;
            // Marks the current check as dropped; its Dateistand is disposed once the pre-pass has
            // also finished.
            if (alt != null) alt.Verfalle();
        }

        private void LeereHash(string platzhalter)
        {
            // Clears all five hash rows and their match state; the SHA512 field goes back to
            // single-line mode, which Hashstand switches on only for a full 128-character value.
            for (int i = 0; i < hashReihen.Length; i++)
            {
                Reihe r = hashReihen[i];
                if (i == 4) r.Feld.Multiline = false;
                r.Wert = "";
                r.Feld.Text = "";
                r.Feld.Zustand = 0;
                Platz(r, platzhalter, true);
            }
        }

        private void StarteHash()
        {
            // Hashes zugriff with all five algorithms against the opened file state, resets speed
            // samples and progress and offers Abbrechen; Takt then follows the run through
            // Hashstand.
            lauf = new HashLauf(zugriff, VERFAHREN, pruefung.Stand);
            hashGezeigt = false;
            proben.Clear();
            LeereHash("wird berechnet…");
            Haupt(delegate { return Sprache.T("Prüfsummen werden berechnet…"); });
            Unter(delegate { return ""; });
            unterWarn = false;
            balken.Wert = 0;
            balken.Visible = true;
            FussKnopf("Abbrechen", true);
            laufUhr.Restart();
            lauf.Start();
            Vergleiche();
        }

        private void StarteSignatur()
        {
            // Two threads run in parallel and both write into the captured p. One reads the
            // embedded signature block; the other asks for the trust verdict, skipping catalog
            // search above KATALOG_GRENZE, and for a catalog verdict also reads the catalog's
            // signature. Takt shows the result once both Sig and Vt are set.
            Pruefung p = pruefung;
            sigDa = false;
            SignaturOffen();
            new Thread(delegate () { Signatur s = SigLeser.Lies(p.Zugriff, p.Stand); p.ZeitSignatur = Programm.Sek(); p.Sig = s; }) { IsBackground = true, Name = "Signaturblock" }.Start();
            new Thread(delegate () {
                Vertrauen v = Pruefer.Pruefe(p.Zugriff, KATALOG_GRENZE, p.Stand);
                if (v.Art == "Katalog" && v.Katalog.Length > 0) p.KatSig = SigLeser.Lies(v.Katalog);
                p.ZeitStatus = Programm.Sek();
                p.Vt = v;
            }) { IsBackground = true, Name = "Signaturstatus" }.Start();
        }

        private static string[] Gezogen(DragEventArgs e)
        {
            // Returns the dropped paths only when the data holds a file list whose first entry is
            // not empty; null refuses the drop.
            if (e.Data == null || !e.Data.GetDataPresent(DataFormats.FileDrop)) return null;
            string[] d = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (d == null || d.Length == 0 || String.IsNullOrEmpty(d[0])) return null;
            return d;
        }

        private void Wechsle(string[] dateien)
        {
            // Cancels any running hash, shows the new path at once and starts a non-first check;
            // only the first path is checked, with a notice when there were more. Outside
            // Pruefmodus the window is brought to the front.
            if (lauf != null) lauf.Abbrechen();
            pfad = dateien[0];
            zugriff = "";
            ZeigePfad();
            StartePruefung(false);
            if (dateien.Length > 1) Melde(Sprache.T("Mehrere Dateien gezogen · geprüft wird die erste."));
            if (!aufruf.Pruefmodus) Activate();
        }

        private void AbbruchOderNeu()
        {
            // While the run is in state 1 the button cancels and disables itself until Hashstand
            // reports the end; otherwise it starts a new check if one is allowed.
            if (lauf != null && lauf.Zustand == 1)
            {
                lauf.Abbrechen();
                FussKnopf("Abbrechen", false);
                Haupt(delegate { return Sprache.T("Wird abgebrochen…"); });
                return;
            }
            if (neuErlaubt) StartePruefung(false);
        }

        private void Takt()
        {
            // Runs every 100 ms on the UI thread and is where background results reach the
            // controls, in this order: pre-pass, update search, online revocation check, hash
            // progress, signature, timed messages, copy buttons and the check-mode steps.
            // vorGezeigt lets ZeigeVorlauf run at most once per check.
            if (!vorGezeigt && pruefung != null && pruefung.VorFertig) { vorGezeigt = true; ZeigeVorlauf(); }
            if (suche != null && suche.Fertig)
            {
                // The search is detached before its result is shown, so the next tick does not
                // show it again.
                Netz.Suche fertig = suche;
                suche = null;
                ZeigeNeu(fertig.Fund);
                if (hilfe != null && !hilfe.IsDisposed) hilfe.ZeigeStand();
            }
            // An online check with no answer after 15 s is dropped; the thread keeps running in
            // the background on its copy, which is taken over only if it ended in time without
            // error and Vt is still the same object.
            if (sperrThread != null && (!sperrThread.IsAlive || uhr.ElapsedMilliseconds > sperrBis))
            {
                // fertig separates an ended thread from a timeout; after a timeout fehler stays
                // null, and the message reports no answer within 15 s.
                bool fertig = !sperrThread.IsAlive;
                string fehler = fertig ? sperrFehler[0] : null;
                sperrThread = null;
                // The outcome is applied only while the signature is shown for the same Vertrauen
                // object that was checked; after a new file only the message appears.
                if (sigDa && pruefung != null && pruefung.Vt == sperrZiel)
                {
                    if (fertig && fehler == null) pruefung.Vt = sperrKopie;
                    ZeigeSignatur();
                }
                Melde(fehler != null ? Sprache.T(AlsFehler(fehler))
                    : Sprache.T(fertig ? "Sperrstatus online geprüft" : "Sperrstatus online: keine Antwort in 15 s"), 4000);
            }
            // Hash progress is polled until the final state has been shown once.
            if (lauf != null && !hashGezeigt) Hashstand();
            if (pfadOk && !sigDa && pruefung.Sig != null && pruefung.Vt != null)
            {
                sigDa = true;
                // A call Zustand starting with 'sperrlage=' forces a revocation case before
                // display; the 10-character prefix is cut off.
                if (aufruf.Zustand.StartsWith("sperrlage=", StringComparison.Ordinal))
                    GestellteSperrlage(pruefung.Vt, aufruf.Zustand.Substring(10));
                ZeigeSignatur();
            }
            // Once hashes and signature are shown the Dateistand is no longer needed, so the check
            // is released.
            if (pfadOk && hashGezeigt && sigDa) GibFrei();

            // A timed message replaces the secondary text until meldungBis; the warning role
            // applies only to the regular text.
            bool meldetBis = meldung.Length > 0 && uhr.ElapsedMilliseconds < meldungBis;
            string unterText = meldetBis ? meldung : unter;
            string unterRolle = !meldetBis && unterWarn ? "warn" : "schwach";
            // Role and text are reassigned only when they differ, avoiding redundant updates every
            // tick.
            if (lblUnter.Tag as string != unterRolle) ZenlaLia.Bau.Rolle(lblUnter, unterRolle);
            if (lblUnter.Text != unterText) lblUnter.Text = unterText;

            // A copy button is enabled exactly when its row has a value.
            foreach (Reihe r in alle)
            {
                bool mit = r.Wert.Length > 0;
                if (r.Kopie.Enabled != mit) r.Kopie.Enabled = mit;
            }
            Pruefschritt();
        }

        // Stand der Hashberechnung in der Oberfläche zeigen
        private void Hashstand()
        {
            // Reads state and counters once per tick; gelesen is clamped to gesamt so progress
            // never exceeds 100 %.
            int zustand = lauf.Zustand;
            long gesamt = lauf.Gesamt, gelesen = lauf.Gelesen;
            if (gesamt > 0 && gelesen > gesamt) gelesen = gesamt;
            if (zustand == 1)
            {
                // Integer percent: 750 MB read of 3 GB gives 750 × 100 / 3072 = 24.
                int prozent = gesamt > 0 ? (int)(gelesen * 100 / gesamt) : 0;
                balken.Wert = prozent;
                long jetzt = uhr.ElapsedMilliseconds;
                // Each tick adds a sample; samples older than one second are dropped while more
                // than two remain, so the oldest left spans up to about one second.
                proben.Enqueue(new long[] { jetzt, gelesen });
                while (proben.Count > 2 && jetzt - proben.Peek()[0] > 1000) proben.Dequeue();
                long[] alt = proben.Peek();
                string text = "";
                // One unit, chosen from the total, is used for both numbers: a 3 GB total gives
                // mass 3 and one decimal, e.g. '1.2 von 3.0 GB · 40 %'.
                if (gesamt > 0)
                {
                    double skala = 1;
                    int mass = 0;
                    while (gesamt / skala >= 1024 && mass < 4) { skala *= 1024; mass++; }
                    string[] einheit = { Sprache.T("Byte"), "KB", "MB", "GB", "TB" };
                    string zahlformat = mass >= 3 ? "N1" : "N0";
                    text = Sprache.T("{0} von {1} {2} · {3} %",
                        (gelesen / skala).ToString(zahlformat, Sprache.Zahlen),
                        (gesamt / skala).ToString(zahlformat, Sprache.Zahlen), einheit[mass], prozent);
                    // Speed appears only once the samples span at least 300 ms; 100 MB read in 500
                    // ms gives 200 MB/s.
                    if (jetzt - alt[0] >= 300)
                        text += " · " + Menge((gelesen - alt[1]) * 1000.0 / (jetzt - alt[0]), -1) + "/s";
                }
                text += (text.Length > 0 ? " · " : "") + Laufzeittext(laufUhr.Elapsed);
                string stand = text;
                // The text is copied into a local so the delegate keeps this tick's value.
                Unter(delegate { return stand; });
            }
            else if (zustand >= 2)
            {
                // States 2 and above are final: 2 delivers results, 3 is a cancellation and other
                // values are failures, with 'Erneut versuchen' offered for 4.
                hashGezeigt = true;
                laufUhr.Stop();
                balken.Visible = false;
                if (zustand == 2)
                {
                    string[] ergebnis = lauf.Ergebnis;
                    for (int i = 0; i < hashReihen.Length; i++)
                    {
                        Reihe r = hashReihen[i];
                        // A missing result leaves the row empty with the run's reason for that
                        // algorithm as placeholder.
                        if (ergebnis != null && ergebnis[i] != null)
                        {
                            r.Wert = ergebnis[i];
                            Platz(r, "", false);
                            // A full 128-character SHA512 is shown as two lines of 64; Wert keeps
                            // the unbroken value for copying and comparing.
                            if (i == 4 && ergebnis[i].Length == 128)
                            {
                                // SHA512 zweizeilig, Rand wie im SHA384-Feld
                                r.Feld.Multiline = true;
                                r.Feld.WordWrap = true;
                                // The left margin is taken from the low 16 bits of the SHA384
                                // field's margin value, adjusted by scaled 8 minus scaled 6 minus
                                // 1 px, and then set on the SHA512 field.
                                int abstand = (int)((long)Nativ.SendMessage(hashReihen[3].Feld.Handle, 0x00d4, IntPtr.Zero, IntPtr.Zero) & 0xffff) + Thema.S(8) - Thema.S(6) - 1;
                                Nativ.SendMessage(r.Feld.Handle, 0x00d3, (IntPtr)3, (IntPtr)abstand);
                                r.Feld.Text = ergebnis[i].Substring(0, 64) + "\r\n" + ergebnis[i].Substring(64);
                            }
                            else r.Feld.Text = ergebnis[i];
                        }
                        else
                        {
                            Platz(r, lauf.Hinweis[i], true);
                        }
                    }
                    // Manifest-Soll bei bekanntem Dateinamen, sonst Beilage
                    if (txtVergleich.Text.Length == 0)
                    {
                        // An empty comparison field is filled automatically, first with
                        // Netz.Paketsoll for the file name, else with a sidecar checksum from the
                        // pre-pass; setzeSoll keeps the TextChanged handler from clearing the
                        // source.
                        string soll = Netz.Paketsoll(Path.GetFileName(pfad));
                        if (soll.Length > 0) { setzeSoll = true; try { sollQuelle = "Manifest"; txtVergleich.Text = soll; } finally { setzeSoll = false; } }
                        else if (pruefung.Beilage != null && pruefung.Beilage.Hex.Length > 0) { setzeSoll = true; try { sollQuelle = "Beilage"; txtVergleich.Text = pruefung.Beilage.Hex; } finally { setzeSoll = false; } }
                    }
                    // Duration and size are copied into locals so the stored delegate can rebuild
                    // the summary after a language change.
                    double sek = lauf.Sekunden;
                    long alles = gesamt;
                    Haupt(delegate { return Sprache.T("Fertig"); });
                    unterWarn = false;
                    Unter(delegate {
                        // Example: 2 GB in 4.0 s reads '2.0 GB in 4.0 s · 512 MB/s'; below 0.1 s
                        // only the 'unter 0,1 s' text appears, without a rate.
                        string zeit = sek < 0.1 ? Sprache.T("{0} in unter 0,1 s", Menge(alles, -1))
                            : Sprache.T("{0} in {1} s", Menge(alles, -1), sek.ToString("N1", Sprache.Zahlen));
                        return sek >= 0.1 && alles > 0 ? zeit + " · " + Menge(alles / sek, -1) + "/s" : zeit;
                    });
                    FussKnopf("Abbrechen", false);

                    // Warnung, wenn die Datei keinen festen Stand hatte
                    string achtung = "";
                    // Warnings in priority order: file changed or deleted during hashing, file
                    // open for writing elsewhere, path now leading to another file; any of them
                    // turns the footer button into 'Neu berechnen'.
                    if (lauf.Veraendert)
                    {
                        achtung = lauf.Geloescht
                            ? "Achtung: Datei während des Rechnens gelöscht · Prüfsummen ohne festen Stand"
                            : "Achtung: Datei während des Rechnens geändert · Prüfsummen ohne festen Stand";
                        // After a change the size row shows the length at the end of the run.
                        if (!lauf.Geloescht) ZeigeGroesse(lauf.Endlaenge);
                    }
                    else if (pruefung.Stand != null && !pruefung.Stand.Fest)
                        achtung = "Achtung: Datei ist anderswo zum Schreiben geöffnet · Angaben ohne festen Stand";
                    else if (lauf.Umgeleitet)
                        achtung = "Achtung: Der Pfad führt inzwischen zu einer anderen Datei · geprüft ist die ursprüngliche";
                    if (achtung.Length > 0)
                    {
                        warnung = delegate { return Sprache.T(achtung); };
                        unterWarn = true;
                        Unter(warnung);
                        FussKnopf("Neu berechnen", true);
                        neuErlaubt = true;
                    }
                }
                else
                {
                    // Cancelled and failed runs give every hash row a placeholder; a failure shows
                    // the error with the path as detail.
                    string platz = zustand == 3 ? "abgebrochen" : "nicht berechnet";
                    foreach (Reihe r in hashReihen) Platz(r, platz, true);
                    string fehler = lauf.Fehler;
                    string wo = pfad;
                    if (zustand == 3) { Haupt(delegate { return Sprache.T("Abgebrochen"); }); Unter(delegate { return Sprache.T("Die Prüfsummen wurden nicht berechnet."); }); }
                    else { Haupt(4, delegate { return Sprache.T(AlsFehler(fehler)); }); Unter(delegate { return wo; }); }
                    FussKnopf(zustand == 4 ? "Erneut versuchen" : "Neu berechnen", true);
                    neuErlaubt = true;
                }
                // The comparison reruns in every final state so its verdict matches the rows.
                Vergleiche();
            }
        }

        private void Aussage(int art, string text)
        {
            // Art 0 with a non-empty text is shown as style 5; the tooltip repeats the text in
            // full.
            aussage.Art = art == 0 && text.Length > 0 ? 5 : art;
            aussage.Text = text;
            tipp.SetToolTip(aussage, text);
        }

        private static string Zeittext(DateTime utc)
        {
            // Converts to local time and formats invariantly as year-month-day
            // hours:minutes:seconds.
            return utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", INV);
        }

        private static string Datum(DateTime d)
        {
            // DateTime.MinValue stands for a missing date throughout and prints as '?'.
            return d == DateTime.MinValue ? "?" : d.ToString("yyyy-MM-dd", INV);
        }

        private static string Kurz(string s, int n)
        {
            // Cuts to n characters including the ellipsis: a 30-character name with n = 24 keeps
            // 23 characters plus '…'. Expects a non-null string.
            return s.Length > n ? s.Substring(0, n - 1) + "…" : s;
        }

        internal static string Zeitstempeltext(string zustand, bool katalog, string art, string stelle)
        {
            // Joins acceptance, kind and authority with ' · '. 'keiner' returns one fixed text;
            // other values such as 'ungeprueft' add no acceptance part. Example: ('angenommen',
            // true, 'Gegensignatur', '') gives 'angenommen (Katalog) · Authenticode-Gegensignatur
            // · Zeitstempelstelle unbekannt'.
            if (zustand == "keiner")
                return Sprache.T("keiner · läuft mit dem Zertifikat ab");
            List<string> teile = new List<string>();
            if (zustand == "angenommen")
                teile.Add(Sprache.T("angenommen") + (katalog ? " (" + Sprache.T("Katalog") + ")" : ""));
            else if (zustand == "nichtangenommen")
                teile.Add(Sprache.T("nicht angenommen"));
            if (art == "Gegensignatur")
                teile.Add(Sprache.T("Authenticode-Gegensignatur"));
            else if (!String.IsNullOrEmpty(art))
                teile.Add(art);
            teile.Add(String.IsNullOrEmpty(stelle) ? Sprache.T("Zeitstempelstelle unbekannt") : stelle);
            return String.Join(" · ", teile.ToArray());
        }

        internal static string Sperrfall(string zurSignaturzeit, string heute)
        {
            // Revoked at signing wins as 'gesperrt'; revoked only today becomes 'inzwischen';
            // otherwise the signing-time state passes through, and null becomes empty.
            if (zurSignaturzeit == "gesperrt") return "gesperrt";
            if (heute == "gesperrt") return "inzwischen";
            return zurSignaturzeit ?? "";
        }

        internal static string Sperrglied(string fall)
        {
            // German key for the status suffix; 'gesperrt' and unknown cases give none, since
            // ZeigeSignatur words the revoked case itself.
            switch (fall)
            {
                case "nein": return "nicht gesperrt";
                case "unbekannt": return "Sperrlage unbekannt";
                case "nichtpruefbar": return "Sperrlage nicht prüfbar";
                case "inzwischen": return "inzwischen widerrufen";
            }
            return "";
        }

        private static string Sperrwort(string lage)
        {
            // Any other value, including empty, reads as 'nicht geprüft'.
            switch (lage)
            {
                case "nein": return Sprache.T("nicht gesperrt");
                case "unbekannt": return Sprache.T("unbekannt");
                case "nichtpruefbar": return Sprache.T("nicht prüfbar");
                case "gesperrt": return Sprache.T("widerrufen");
                default: return Sprache.T("nicht geprüft");
            }
        }

        private void ZeigeSignatur()
        {
            // Builds the signature card from the trust verdict Vt and the embedded block Sig. It
            // resets rows, certificate, badge and tooltips, picks status text, verdict kurz and
            // style art from Vt.Status, adds shared suffixes, and fills the detail rows from the
            // verified result or, when not valid, from the embedded block marked as unchecked.
            Vertrauen v = pruefung.Vt;
            Signatur s = pruefung.Sig;

            foreach (Reihe r in sigReihen)
                { Platz(r, v.Fehler.Length > 0 ? "nicht geprüft" : "keine Angabe", false); }
            stelle = ""; sperrfall = "";
            zertRoh = null; zertKette = null;
            satzGezeigt = null;
            signaturzeilen = new string[0];
            btnSperrung.Enabled = false;
            tipp.SetToolTip(rStatus.Feld, "");
            tipp.SetToolTip(rSignierer.Feld, "");
            ZeigePlakette("");
            rGueltigBis.Feld.AccessibleDescription = "";
            // The certificate button starts disabled with a reason and is enabled below only when
            // certificate bytes exist.
            SperreZertifikat(v.Fehler.Length > 0 ? "Datei nicht lesbar" : "Kein Zertifikat in der Datei");

            // A read error in the trust check ends here with 'Nicht geprüft' and the error as
            // tooltip.
            if (v.Fehler.Length > 0)
            {
                Aussage(0, Sprache.T("Nicht geprüft"));
                tipp.SetToolTip(aussage, Sprache.T(v.Fehler));
                Deute("", "");
                return;
            }

            // The help anchor comes from status and code; revocation cases later replace it with
            // 'sperrlage'.
            hilfeAnker = Netz.Anker(v.Status, v.Code);
            btnHilfe.Enabled = true;
            bool katalog = v.Art == "Katalog";
            // For catalog verdicts the catalog's own signature supplies chain data when it was
            // read; otherwise the embedded block does.
            Signatur ketten = katalog && pruefung.KatSig != null ? pruefung.KatSig : s;
            // The verified signer is used only for a valid status with a known fingerprint; Waehle
            // then picks the matching embedded entry by index and fingerprint for its timestamp
            // details.
            bool gueltig = v.Status == "Valid" && v.Fingerabdruck.Length > 0;
            Signatur gewaehlt = gueltig ? SigLeser.Waehle(ketten, v.SigIndex, v.Fingerabdruck) : null;

            string sname = Sichtbar(gueltig ? v.Signierer : ketten.Signierer);
            if (sname.Length == 0) sname = Sprache.T("unbekannt");
            // The verdict line uses the name cut to 24 characters; the rows keep the full name.
            string name = Kurz(sname, 24);
            // A negative code prints as its 32-bit pattern, e.g. −1 as 0xFFFFFFFF.
            string code = "0x" + v.Code.ToString("X8");
            string status, kurz;
            int art;
            switch (v.Status)
            {
                case "Valid":
                    {
                        // For valid signatures the revocation case decides the style: revoked 4,
                        // revoked since signing 3, signer not identified 3, catalog or timestamped
                        // signature 2, no timestamp 3.
                        sperrfall = Sperrfall(v.Sperrlage, v.SperrlageHeute);
                        string glied = Sperrglied(sperrfall);
                        // The online part shows the time of the last online check as hours and
                        // minutes.
                        string online = v.SperrOnline ? " (" + Sprache.T("online, {0}", v.SperrOnlineZeit.ToString("HH:mm", INV)) + ")" : "";
                        status = sperrfall == "gesperrt"
                            ? Sprache.T("Zertifikat widerrufen (CERT_E_REVOKED)") + online
                            : Sprache.T("Gültig (Valid)") + (glied.Length > 0 ? ", " + Sprache.T(glied) + online : "");
                        if (sperrfall == "gesperrt")
                        { art = 4;
                            kurz = Sprache.T("Ungültig: Zertifikat widerrufen");
                            hilfeAnker = "sperrlage"; }
                        else if (sperrfall == "inzwischen")
                        {
                            art = 3; hilfeAnker = "sperrlage";
                            kurz = v.WiderrufDatum != DateTime.MinValue
                                ? Sprache.T("Gültig – Zertifikat seit {0} widerrufen", Datum(v.WiderrufDatum))
                                : Sprache.T("Gültig – Zertifikat inzwischen widerrufen");
                        }
                        else if (!gueltig) { art = 3;
                            kurz = Sprache.T("Gültig signiert, Signierer nicht ermittelt"); }
                        else if (katalog) { art = 2;
                            kurz = Sprache.T("Gültig über Windows-Katalog"); }
                        else if (v.HatZeit) { art = 2;
                            kurz = Sprache.T("Gültig signiert von {0}", name); }
                        else { art = 3;
                            kurz = Sprache.T("Gültig signiert von {0}, aber ohne Zeitstempel", name); }
                        break;
                    }
                case "NotSigned":
                    // NotSigned with an embedded block means a block exists but does not verify,
                    // so it is reported as invalid rather than unsigned.
                    if (s.Eingebettet) { status = Sprache.T("Signatur ungültig (NotSigned)");
                        art = 4;
                        kurz = Sprache.T("Ungültig: Signaturblock vorhanden, Signatur stimmt nicht"); }
                    else { status = Sprache.T("Nicht signiert (NotSigned)");
                        art = 0; kurz = Sprache.T("Nicht signiert"); }
                    break;
                case "HashMismatch":
                    // Only TRUST_E_BAD_DIGEST is worded as changed content; any other code with
                    // this status is worded as a damaged block.
                    kurz = Sprache.T(v.Code != Pruefer.TRUST_E_BAD_DIGEST
                        ? "Ungültig: Signaturblock beschädigt"
                        : "Ungültig: Inhalt nach dem Signieren verändert");
                    status = kurz + " (HashMismatch)";
                    art = 4;
                    break;
                case "NotTrusted":
                    status = Sprache.T("Nicht vertrauenswürdig (NotTrusted)");
                    art = 3;
                    kurz = Sprache.T("Signiert von {0}, aber nicht vertrauenswürdig", name);
                    break;
                case "NotSupportedFileFormat":
                    status = Sprache.T("Dateityp trägt keine Signatur (NotSupportedFileFormat)");
                    art = 0; kurz = Sprache.T("Nicht signiert");
                    break;
                case "Incompatible":
                    kurz = Sprache.T("Signaturverfahren nicht unterstützt");
                    status = kurz + " (Incompatible)";
                    art = 3;
                    break;
                default:
                    {
                        // Unknown errors default to style 3 and the hex code; the listed codes
                        // refine cause, style and verdict, and the untrusted-root, chain and
                        // untrusted-subject cases reuse the 'angeblich von' wording with the
                        // signer's name.
                        string ursache = "Unbekannt";
                        art = 3;
                        kurz = Sprache.T("Signatur nicht prüfbar ({0})", code);
                        string angeblich = Sprache.T("Nicht vertrauenswürdig, angeblich von {0}", name);
                        switch ((uint)v.Code)
                        {
                            case 0x800B0003u: // TRUST_E_SUBJECT_FORM_UNKNOWN
                                ursache = "Keine Signatur"; art = 0; kurz = Sprache.T("Nicht signiert"); break;
                            case 0x800B0004u: // TRUST_E_SUBJECT_NOT_TRUSTED
                                ursache = "Nicht vertrauenswürdig"; kurz = angeblich; break;
                            case 0x800B0101u: // CERT_E_EXPIRED
                                ursache = "Zertifikat abgelaufen, Signatur ohne Zeitstempel";
                                kurz = Sprache.T("Signiert von {0}, aber abgelaufen und ohne Zeitstempel", name); break;
                            case 0x80096004u: // TRUST_E_CERT_SIGNATURE
                                ursache = "Zertifikat im Signaturblock verfälscht"; art = 4;
                                kurz = Sprache.T("Ungültig: Zertifikat im Signaturblock verfälscht"); break;
                            case 0x80090006u: // NTE_BAD_SIGNATURE
                            case 0x80091007u: // CRYPT_E_HASH_VALUE
                            case 0xC000A000u: // STATUS_INVALID_SIGNATURE
                                ursache = "Signaturblock verändert"; art = 4;
                                kurz = Sprache.T("Ungültig: Signaturblock verändert"); break;
                            case 0x80096005u: // TRUST_E_TIME_STAMP
                                ursache = "Zeitstempel ungültig"; art = 4;
                                kurz = Sprache.T("Ungültig: Zeitstempel der Signatur stimmt nicht"); break;
                            case 0x800B0109u: // CERT_E_UNTRUSTEDROOT
                                ursache = "Stammzertifikat nicht vertrauenswürdig"; kurz = angeblich; break;
                            case 0x800B010Au: // CERT_E_CHAINING
                                ursache = "Zertifikatskette unvollständig"; kurz = angeblich; break;
                            case 0x800B010Cu: // CERT_E_REVOKED
                                ursache = "Zertifikat widerrufen"; art = 4;
                                kurz = Sprache.T("Ungültig: Zertifikat widerrufen"); break;
                        }
                        // ASN.1-Fehler: der Signaturblock ist nicht lesbar
                        if ((v.Code & unchecked((int)0xFFFFFF00)) == unchecked((int)0x80093100))
                        { ursache = "Signaturblock beschädigt"; art = 4;
                            kurz = Sprache.T("Ungültig: Signaturblock beschädigt"); }
                        // Example: code 0x80093102 matches the mask above and reads 'Signaturblock
                        // beschädigt (UnknownError, 0x80093102)'.
                        status = Sprache.T(ursache) + " (UnknownError, " + code + ")";
                        break;
                    }
            }
            // Shared suffixes: the verification kind, the number of embedded signatures with one
            // line each in the tooltip, and a note when catalog search was skipped for size, which
            // also rewrites an unsigned verdict.
            if (v.Art.Length > 0) status += ", " + Sprache.T(v.Art);
            if (!katalog && s.Anzahl > 1) { status += ", " + Sprache.T("{0} Signaturen", s.Anzahl);
                // Lines carry a checked mark only when the verdict is valid; −1 yields no lines.
                signaturzeilen = Signaturzeilen(s, gueltig ? v.SigIndex : -1, v.Fingerabdruck); }
            if (v.KatalogUebersprungen)
            { status += ", " + Sprache.T("Katalogsuche ab 512 MB übersprungen");
                if (art == 0) kurz = Sprache.T("Nicht eingebettet signiert, Katalog nicht geprüft"); }
            Setze(rStatus, status);
            if (signaturzeilen.Length > 0)
                tipp.SetToolTip(rStatus.Feld, status + "\n" + String.Join("\n", signaturzeilen));

            if (gueltig)
            {
                Setze(rSignierer, v.Signierer);
                Setze(rAussteller, v.Aussteller);
                // The trusted-publisher note is appended only to the displayed text; the copied
                // Wert keeps the bare signer.
                if (v.Herausgeber.Length > 0) rSignierer.Feld.Text = v.Signierer + Sprache.T(" · vertrauenswürdiger Herausgeber ({0})", Sprache.T(v.Herausgeber));
                satzGezeigt = v.Satz;
                if (satzGezeigt != null)
                    tipp.SetToolTip(rSignierer.Feld, Sichtbar(satzGezeigt.SigniererDN)
                        + (satzGezeigt.Kette.Length > 1
                            ? "\n" + Sprache.T("Kette") + ": " + Sichtbar(String.Join(" > ", satzGezeigt.Kette)) : ""));

                // Online revocation checking is offered only with certificate bytes, permission
                // and no check already running.
                btnSperrung.Enabled = v.ZertifikatRoh != null && Netz.Erlaubt("Sperrpruefung") && sperrThread == null;
                BeschrifteSperrung();

                string gueltigBis = v.GueltigBis.ToString("yyyy-MM-dd", INV);
                Setze(rGueltigBis, gueltigBis);
                string anzeige = gueltigBis;
                string tippText = gueltigBis;
                // An expired certificate is noted in the date text and tooltip, which state that
                // the timestamp keeps the signature valid.
                if (v.GueltigBis < DateTime.Now)
                {
                    anzeige += Sprache.T(" (abgelaufen, Zeitstempel gilt)");
                    tippText = Sprache.T("{0}: Zertifikat abgelaufen; der Zeitstempel hält die Signatur gültig", gueltigBis);
                }
                // The call Zustand 'zertifikatsart=ev' forces the EV case even for catalogs;
                // otherwise the certificate kind is shown only for embedded signatures.
                bool evGestellt = aufruf.Zustand == "zertifikatsart=ev";
                string zertArt = evGestellt ? "ev" : v.Zertifikatsart;
                string plakettenWahl = "";
                if (!katalog || evGestellt)
                {
                    if (zertArt == "ev" || zertArt == "ov")
                    {
                        bool istEv = zertArt == "ev";
                        // EV shows the badge; OV is appended to the date text instead.
                        if (istEv) plakettenWahl = "ev"; else anzeige += Sprache.T(" · OV-Zertifikat");
                        tippText += " · " + Sprache.T(istEv ? "Extended Validation: Identität streng geprüft, Schlüssel in Hardware; für SmartScreen seit 2024 ohne Bedeutung" : "Organization Validation: Identität der Organisation geprüft");
                    }
                }
                rGueltigBis.Feld.Text = anzeige;
                tipp.SetToolTip(rGueltigBis.Feld, tippText);
                rGueltigBis.Feld.AccessibleDescription = tippText;
                ZeigePlakette(plakettenWahl);
                Setze(rSigZeit, v.HatZeit ? Zeittext(v.Zeit) : Sprache.T("kein Zeitstempel"));

                // A countersignature of the selected entry counts as used when it matches the
                // accepted time within one second or when the verdict has no time. Accepted time
                // gives 'angenommen', no accepted time but a countersignature 'nichtangenommen',
                // neither 'keiner'.
                bool gegenda = gewaehlt != null && gewaehlt.HatZeit;
                bool gleich = gegenda && v.HatZeit && Math.Abs((gewaehlt.Zeit - v.Zeit).TotalSeconds) < 1;
                bool gegen = gegenda && (gleich || !v.HatZeit);
                string zeitstempel = !v.HatZeit ? (!gegenda ? "keiner" : "nichtangenommen") : "angenommen";
                if (gegen) stelle = Sichtbar(gewaehlt.Zeitstempelstelle);
                Setze(rZeitstempel, Zeitstempeltext(zeitstempel, katalog, gegen ? gewaehlt.ZeitArt : "", stelle));

                Aussage(art, kurz);
                // The verdict tooltip adds how the revocation state was obtained.
                tipp.SetToolTip(aussage, Sperrtipp(kurz, v, katalog));
                zertRoh = v.ZertifikatRoh; zertKette = v.Kette;
                // Certificate bytes from the verdict enable the dialog; without them the button
                // explains that the signer was not identified.
                if (zertRoh != null && zertRoh.Length > 0) FreiZertifikat(katalog);
                else SperreZertifikat("Signierer nicht ermittelt");
                Deute(v.Status, sperrfall);
                return;
            }

            // Not valid: a read error in the block with no fingerprint ends with that error as an
            // invalid verdict.
            if (ketten.Fehler.Length > 0 && ketten.Fingerabdruck.Length == 0)
            {
                Aussage(4, Sprache.T(ketten.Fehler));
                Deute(v.Status, "");
                return;
            }
            // Otherwise the details of an embedded block are shown with the unchecked prefix, and
            // its certificate can still be opened.
            if (ketten.Eingebettet && ketten.Fingerabdruck.Length > 0)
            {
                string vorsatz = Sprache.T(UNGEPRUEFT);
                Setze(rSignierer, ketten.Signierer.Length > 0 ? vorsatz + ketten.Signierer : "");
                Setze(rAussteller, ketten.Aussteller.Length > 0 ? vorsatz + ketten.Aussteller : "");
                Setze(rSigZeit, ketten.HatZeit ? vorsatz + Zeittext(ketten.Zeit) : Sprache.T("kein Zeitstempel"));
                Setze(rGueltigBis, vorsatz + ketten.GueltigBis.ToString("yyyy-MM-dd", INV));
                if (ketten.HatZeit)
                {
                    stelle = Sichtbar(ketten.Zeitstempelstelle);
                    Setze(rZeitstempel, vorsatz + Zeitstempeltext("ungeprueft", false, ketten.ZeitArt, stelle));
                }
                if (ketten.ZertifikatRoh != null && ketten.ZertifikatRoh.Length > 0)
                { zertRoh = ketten.ZertifikatRoh; zertKette = ketten.Kette;
                    FreiZertifikat(false); }
            }
            Aussage(art, kurz);
            Deute(v.Status, "");
        }

        // Tipp zur Aussage mit der Sperrlage
        private string Sperrtipp(string kurz, Vertrauen v, bool katalog)
        {
            string text;
            // 'nein' names the list's issue date and, if known, its end date; revoked cases name
            // list and revocation dates; any other case, including empty, says the revocation
            // state was not checked. For catalogs a note says the state belongs to the catalog
            // certificate.
            switch (sperrfall)
            {
                case "nein":
                    text = v.SperrlisteBis != DateTime.MinValue
                        ? Sprache.T("{0} · geprüft ohne Netz · Sperrliste vom {1}, gültig bis {2}", kurz, Datum(v.SperrlisteVon), Datum(v.SperrlisteBis))
                        : Sprache.T("{0} · geprüft ohne Netz · Sperrliste vom {1}", kurz, Datum(v.SperrlisteVon));
                    break;
                case "unbekannt":
                    text = Sprache.T("{0} · geprüft ohne Netz · keine Sperrliste im Zwischenspeicher (ohne Netz normal)", kurz);
                    break;
                case "nichtpruefbar":
                    text = Sprache.T("{0} · geprüft ohne Netz · das Zertifikat nennt keine Sperrliste", kurz);
                    break;
                case "gesperrt":
                case "inzwischen":
                    text = Sprache.T("{0} · laut Sperrliste vom {1}", kurz, Datum(v.SperrlisteVon));
                    if (v.WiderrufDatum != DateTime.MinValue) text += " · " + Sprache.T("widerrufen seit {0}", Datum(v.WiderrufDatum));
                    break;
                default:
                    text = Sprache.T("{0} · geprüft ohne Netz, die Sperrlage des Zertifikats ist nicht geprüft", kurz);
                    break;
            }
            if (katalog && sperrfall.Length > 0) text += " · " + Sprache.T("Sperrlage des Katalogzertifikats");
            return text;
        }

        // Sperrlage für den Blocktext
        private string Sperrblock(Vertrauen v)
        {
            // The 'Sperrlage' line of the copied block: both states plus list and revocation dates
            // where known.
            string block = Sprache.T("zur Signaturzeit {0} · heute {1}",
                Sperrwort(v.Sperrlage), Sperrwort(v.SperrlageHeute));
            if (v.SperrlisteVon != DateTime.MinValue)
                block += " (" + Sprache.T("Sperrliste vom {0}", Datum(v.SperrlisteVon)) + ")";
            if (v.WiderrufDatum != DateTime.MinValue)
                block += " · " + Sprache.T("widerrufen seit {0}", Datum(v.WiderrufDatum));
            return block;
        }

        private void ZeigeZertifikat()
        {
            // Never in Pruefmodus; dialogOffen and the disabled button prevent a second dialog.
            // Errors become a timed message, and afterwards the button is enabled again only if
            // certificate bytes are still present.
            if (aufruf.Pruefmodus || dialogOffen || zertRoh == null) return;
            dialogOffen = true;
            btnZertifikat.Enabled = false;
            try
            {
                using (Zertifikatsdialog dlg = new Zertifikatsdialog(zertRoh, zertKette, Handle))
                    dlg.Oeffne(false);
            }
            catch (Exception e) { Melde(Sprache.T(AlsFehler(Fehlertext.Zu(e)))); }
            finally { dialogOffen = false;
                btnZertifikat.Enabled = zertRoh != null; }
        }

        private void PruefeSperrungOnline()
        {
            // Requires: not Pruefmodus, signature shown, no check running, and a valid verdict
            // with certificate bytes and permission. The 15 s message and sperrBis use the same
            // timeout that Takt enforces.
            if (aufruf.Pruefmodus || !sigDa || sperrThread != null || pruefung == null) return;
            Vertrauen v = pruefung.Vt;
            if (v == null || v.Status != "Valid" || v.ZertifikatRoh == null || !Netz.Erlaubt("Sperrpruefung")) return;
            btnSperrung.Enabled = false;
            Melde(Sprache.T("Sperrstatus wird online geprüft…"), 15000);
            sperrZiel = v;
            sperrBis = uhr.ElapsedMilliseconds + 15000;
            // The check runs on a copy so that a thread past the timeout changes nothing shown; an
            // error is kept for Takt, which reports it instead of success.
            Vertrauen kopie = v.Kopie();
            string[] fehler = new string[1];
            sperrKopie = kopie;
            sperrFehler = fehler;
            // Exceptions are caught inside the thread so they cannot end the process; Takt reads
            // the slot only for a thread that has ended.
            Thread th = new Thread(delegate () { try { Pruefer.SperrlageOnline(kopie); } catch (Exception x) { fehler[0] = Fehlertext.Zu(x); } }) { IsBackground = true, Name = "Sperrpruefung" };
            sperrThread = th;
            th.Start();
        }

        private void BeschrifteSperrung()
        {
            // Button tooltip and accessible description explain what the online check sends, or
            // that it is switched off.
            bool erlaubt = Netz.Erlaubt("Sperrpruefung");
            string erklaerung = erlaubt
                ? Sprache.T("Fragt Sperrliste und OCSP-Dienst aus dem Zertifikat der Datei ab (übermittelt dessen Seriennummer an die Zertifizierungsstelle) – nie von selbst")
                : Sprache.T("Vom Administrator abgeschaltet");
            btnSperrung.AccessibleDescription = erklaerung;
            tipp.SetToolTip(btnSperrung, erklaerung);
        }

        // Eine Zeile je Signatur, höchstens acht
        internal static string[] Signaturzeilen(Signatur s, int geprueft, string fingerabdruck)
        {
            // Each line reads number · algorithm · signer cut to 64 · local time or 'kein
            // Zeitstempel' · checked or not; an entry counts as checked only when both index and
            // fingerprint match. With 11 signatures eight lines follow and a ninth reads '… 3
            // weitere'.
            if (s == null || s.Alle == null || geprueft < 0) return new string[0];
            List<string> zeilen = new List<string>();
            for (int i = 0; i < s.Alle.Length; i++)
            {
                if (i >= 8)
                {
                    zeilen.Add("… " + Sprache.T("{0} weitere", s.Alle.Length - 8));
                    break;
                }
                Signatur eintrag = s.Alle[i];
                bool gewaehlt = i == geprueft
                    && String.Equals(eintrag.Fingerabdruck, fingerabdruck, StringComparison.OrdinalIgnoreCase);
                string signierer = Sichtbar(Kurz(eintrag.Signierer ?? "", 64));
                zeilen.Add((i + 1).ToString(INV) + " · " + Sichtbar(eintrag.Verfahren ?? "") + " · "
                    + (signierer.Length > 0 ? signierer : Sprache.T("unbekannt")) + " · "
                    + (eintrag.HatZeit ? eintrag.Zeit.ToLocalTime().ToString("yyyy-MM-dd HH:mm", INV) : Sprache.T("kein Zeitstempel")) + " · "
                    + Sprache.T(gewaehlt ? "geprüft" : "nicht geprüft"));
            }
            return zeilen.ToArray();
        }

        private void SperreZertifikat(string grund)
        {
            // Disables the button with a reason key; FreiZertifikat clears the reason and enables
            // it unless a dialog is open. Both refresh label and tooltip.
            zertGrund = grund; zertKatalog = false;
            btnZertifikat.Enabled = false;
            BeschrifteZertifikat();
        }

        private void FreiZertifikat(bool katalog)
        {
            zertGrund = ""; zertKatalog = katalog;
            btnZertifikat.Enabled = !dialogOffen;
            BeschrifteZertifikat();
        }

        private void BeschrifteZertifikat()
        {
            btnZertifikat.Text = Sprache.T("Zertifikat anzeigen…");
            btnZertifikat.AccessibleName = btnZertifikat.Text;
            string erklaerung;
            // With a reason, tooltip and description show only that; otherwise they explain that
            // the dialog shows today's view while the card reflects signing time, plus a note for
            // catalog certificates.
            if (zertGrund.Length > 0) erklaerung = Sprache.T(zertGrund);
            else
            {
                erklaerung = Sprache.T("Windows zeigt das Zertifikat zum heutigen Tag, die Karte zur Signaturzeit");
                if (zertKatalog) erklaerung += " · " + Sprache.T("Zertifikat des Katalogs");
            }
            btnZertifikat.AccessibleDescription = zertGrund.Length > 0 ? erklaerung
                : Sprache.T("Öffnet den Zertifikatsdialog von Windows") + " · " + erklaerung;
            tipp.SetToolTip(btnZertifikat, erklaerung);
        }

        private void Melde(string text)
        {
            // Default display time for short messages is 2.5 s.
            Melde(text, 2500);
        }

        private void MeldeStapel()
        {
            // Batch mode is locked; both its button and Ctrl+2 end here.
            Melde(Sprache.T("Stapelverarbeitung: in Vorbereitung"), 4000);
        }

        // Kurzmeldung im Untertext für eine bestimmte Zeit
        private void Melde(string text, int ms)
        {
            // A newer message replaces an older one; Takt shows it until uhr passes meldungBis.
            meldung = text;
            meldungBis = uhr.ElapsedMilliseconds + ms;
        }

        public void MeldeFehler(string text)
        {
            // Shows the text as the main status in error style; the delegate translates it each
            // time it is displayed.
            Haupt(4, delegate { return Sprache.T(AlsFehler(text)); });
        }

        internal static string AlsFehler(string deutsch)
        {
            // Adds 'Fehler: ' unless the text already starts with it or with 'Lesefehler: ', so
            // the prefix is never doubled. Expects non-null text.
            return deutsch.StartsWith("Fehler: ", StringComparison.Ordinal)
                || deutsch.StartsWith("Lesefehler: ", StringComparison.Ordinal)
                ? deutsch : "Fehler: " + deutsch;
        }

        private bool InDieAblage(string text)
        {
            // Clipboard access can fail while another program holds it; that case only shows a
            // message.
            try { Clipboard.SetText(text); return true; }
            catch { Melde(Sprache.T("Zwischenablage ist belegt · nicht kopiert.")); return false; }
        }

        private void Kopiere(Reihe r)
        {
            // Empty rows copy nothing; a successful copy names the row in the message.
            if (r.Wert.Length == 0) return;
            if (InDieAblage(r.Wert)) Melde(Sprache.T("Kopiert: {0}", Sprache.T(r.Titel)));
        }

        private void KopiereAlles()
        {
            if (InDieAblage(Blocktext())) Melde(Sprache.T("Kopiert: alle Angaben"));
        }

        private void Einfuegen()
        {
            try
            {
                if (!Clipboard.ContainsText()) return;
                string text = Clipboard.GetText().Trim();
                // Pasted text is trimmed and cut to VERGLEICH_MAX characters; writing the field
                // fires TextChanged, which marks the Soll as typed and compares.
                txtVergleich.Text = text.Length > VERGLEICH_MAX ? text.Substring(0, VERGLEICH_MAX) : text;
            }
            catch { Melde(Sprache.T("Zwischenablage ist belegt · nichts eingefügt.")); }
        }

        // Alle Angaben als Text für die Zwischenablage
        private string Blocktext()
        {
            // Assembles 'Label: value' lines with labels padded to 24 characters, in row order.
            // Extra lines follow the timestamp row (authority, revocation state, certificate
            // details, one line per signature) and the SHA512 row (comparison verdict and source),
            // then an optional note and a final tool line.
            StringBuilder s = new StringBuilder();
            List<Reihe> folge = new List<Reihe>(alle);
            // Reverse(1, 2) swaps entries 1 and 2, so the path is written before the size.
            folge.Reverse(1, 2);
            foreach (Reihe r in folge)
            {
                // A two-line SHA512 field would contain a line break, so Wert is used; other rows
                // contribute their displayed text, which can carry suffixes such as the publisher
                // note.
                string wert = r.Feld.Multiline ? r.Wert : r.Feld.Text;
                // Empty values fall back to the bracketed placeholder from Platz, e.g. '(wird
                // berechnet)'.
                wert = wert.Length > 0 ? wert + r.Blockzusatz : r.Fehlt;
                s.Append((Sprache.T(r.Block) + ":").PadRight(24)).Append(Sichtbar(wert)).Append("\r\n");
                if (r == rZeitstempel)
                {
                    if (stelle.Length > 0) s.Append((Sprache.T("Zeitstempelstelle") + ":").PadRight(24)).Append(Sichtbar(stelle)).Append("\r\n");
                    if (sigDa && sperrfall.Length > 0) s.Append((Sprache.T("Sperrlage") + ":").PadRight(24)).Append(Sichtbar(Sperrblock(pruefung.Vt))).Append("\r\n");
                    if (satzGezeigt != null) foreach (string[] z in satzGezeigt.Zeilen())
                        s.Append((Sprache.T(z[0]) + ":").PadRight(24)).Append(Sichtbar(z[1])).Append("\r\n");
                    for (int j = 0; j < signaturzeilen.Length; j++) s.Append((Sprache.T("Signatur {0}", j + 1) + ":").PadRight(24))
                            .Append(signaturzeilen[j]).Append("\r\n");
                }
                if (r == hashReihen[4] && vergleich.Text.Length > 0)
                {
                    string quelle = Vergleichsquelle();
                    s.Append((Sprache.T("Vergleich") + ":").PadRight(24)).Append(Sichtbar(vergleich.Text + (quelle.Length > 0 ? " (" + quelle + ")" : ""))).Append("\r\n");
                }
            }
            // At most one note is added, by priority: pre-pass failure, hash error, hash warning,
            // then a signature read error.
            string hinweis = "";
            if (!pfadOk)
            {
                hinweis = Sprache.T(startMeldung);
            }
            else if (lauf != null && hashGezeigt && lauf.Zustand == 4)
            {
                hinweis = Sprache.T(AlsFehler(lauf.Fehler));
            }
            else if (lauf != null && hashGezeigt && lauf.Zustand == 2
                        && warnung != null)
            {
                hinweis = warnung();
            }
            else if (sigDa && pruefung.Vt.Fehler.Length > 0)
            {
                hinweis = Sprache.T("Signatur: " + pruefung.Vt.Fehler);
            }
            if (hinweis.Length > 0)
            { s.Append((Sprache.T("Hinweis") + ":").PadRight(24)).Append(Sichtbar(hinweis)).Append("\r\n"); }
            s.Append((Sprache.T("Geprüft mit") + ":").PadRight(24))
                .Append(Sprache.T("{0} am {1}", Fenstertitel(), DateTime.Now.ToString("yyyy-MM-dd HH:mm", INV))).Append("\r\n");
            return s.ToString();
        }

        private static bool IstHex(string s)
        {
            // True only for a non-empty string of ASCII hex digits.
            if (s.Length == 0) return false; foreach (char c in s) if (!(c >= '0' && c <= '9' || c >= 'a' && c <= 'f' || c >= 'A' && c <= 'F')) return false; return true;
        }

        // Erste Hexfolge bekannter Länge im Text, auch mit Trennzeichen
        private static string SucheHex(string text)
        {
            // Two passes: first contiguous hex, then byte pairs separated by spaces, colons or
            // hyphens. The lookarounds keep a match from starting or ending inside a longer
            // alphanumeric token, and an optional '0x' may precede it. Only a match whose cleaned
            // length is in LAENGEN counts, e.g. 32 colon-separated pairs give 64 characters. A 250
            // ms regex timeout ends the search with null.
            try
            {
                foreach (string tr in new string[] { "", "[ :\\-]" })
                {
                    string muster = "(?<![0-9A-Za-z])(?:0x)?([0-9A-Fa-f]{2}(?:" + tr + "[0-9A-Fa-f]{2})+)(?![0-9A-Za-z])";
                    foreach (Match m in new Regex(muster, RegexOptions.None, TimeSpan.FromMilliseconds(250)).Matches(text))
                    {
                        string hex = m.Groups[1].Value.Replace(" ", "").Replace(":", "").Replace("-", "");
                        if (Array.IndexOf(LAENGEN, hex.Length) >= 0) return hex;
                    }
                }
            }
            catch (RegexMatchTimeoutException) { }
            return null;
        }

        // Soll aus dem Vergleichsfeld gegen die berechneten Prüfsummen
        private void Vergleiche()
        {
            // Clears all match highlights, then derives a hex Soll from the comparison field in
            // three ways: the cleaned text is pure hex, it starts with an algorithm name followed
            // by ':' or '=', or a hex run is found in the raw text. The length picks the algorithm
            // through LAENGEN, and the Soll is compared case-insensitively with that row.
            foreach (Reihe r in hashReihen) r.Feld.Zustand = 0;
            string vg = txtVergleich.Text;
            if (vg.Length > VERGLEICH_MAX) vg = vg.Substring(0, VERGLEICH_MAX);

            StringBuilder bereinigt = new StringBuilder();
            // Whitespace and both quote characters are dropped, so a quoted, spaced value like "ab
            // cd" becomes abcd.
            foreach (char c in vg) if (!char.IsWhiteSpace(c) && c != '"' && c != '\'') bereinigt.Append(c);
            string rein = bereinigt.ToString();
            // Without a Soll, a sidecar found without a line for this file name is reported;
            // otherwise the verdict is cleared.
            if (rein.Length == 0)
            {
                Sidecar.Fund beilage = pruefung != null && vorGezeigt ? pruefung.Beilage : null;
                if (beilage != null && beilage.Hex.Length == 0)
                {
                    vergleich.Art = 1;
                    vergleich.Text = Sprache.T("{0} gefunden, keine Zeile zu {1}", beilage.Beilage, Kurz(alle[0].Wert, 24));
                    tipp.SetToolTip(vergleich, Sprache.T("kein Soll (Beilage ohne Zeile zu {0})", alle[0].Wert));
                    return;
                }
                vergleich.Art = 0; vergleich.Text = "";
                tipp.SetToolTip(vergleich, "");
                return;
            }

            // reine Hexzahl, Verfahrensname mit Hexzahl oder Hexfolge im Text
            string purhex = IstHex(rein) ? rein : null;
            if (purhex == null)
            {
                foreach (string a in new string[] { "MD5", "SHA-1", "SHA1", "SHA-256", "SHA256", "SHA-384", "SHA384", "SHA-512", "SHA512" })
                {
                    if (!rein.StartsWith(a, StringComparison.OrdinalIgnoreCase)) continue;
                    // Example: 'sha256=' followed by 64 hex digits yields those 64 digits; the
                    // prefix test ignores case.
                    string hex = rein.Substring(a.Length).TrimStart(':', '=');
                    if (IstHex(hex) && Array.IndexOf(LAENGEN, hex.Length) >= 0) { purhex = hex; break; }
                }
            }
            // The regex search runs on the uncleaned text, so separators between byte pairs still
            // count.
            if (purhex == null) purhex = SucheHex(vg);

            int pos = purhex == null ? -1 : Array.IndexOf(LAENGEN, purhex.Length);
            if (pos < 0)
            {
                vergleich.Art = 3;
                vergleich.Text = Sprache.T("keine Prüfsumme bekannter Länge (32, 40, 64, 96 oder 128 Hex-Zeichen)");
                return;
            }
            string soll = hashReihen[pos].Wert;
            // The algorithm matched but its row is empty: 'still being computed' while hashing
            // runs or the pre-pass is pending, otherwise 'not computed'.
            if (soll.Length == 0)
            {
                bool laeuft = (lauf != null && lauf.Zustand == 1) || (pruefung != null && !vorGezeigt);
                vergleich.Art = laeuft ? 1 : 3;
                vergleich.Text = Sprache.T(laeuft ? "{0} wird noch berechnet…" : "{0} ist nicht berechnet", VERFAHREN[pos]);
                return;
            }

            bool gleich = String.Equals(soll, purhex, StringComparison.OrdinalIgnoreCase);
            Sidecar.Fund sollBeilage = sollQuelle == "Beilage" && pruefung != null ? pruefung.Beilage : null;
            // A sidecar Soll is shown more cautiously: a match gets style 1 instead of 2 and no
            // row highlight, a mismatch marks the row, and the tooltip says a match only shows
            // that the two files belong together.
            if (sollBeilage != null)
            {
                string hinter = Beilagequelle(sollBeilage.Beilage, sollBeilage.Einzel) + (sollBeilage.OhneName ? " (" + Sprache.T("Beilage ohne passenden Namen") + ")" : "");
                vergleich.Art = gleich ? 1 : 4;
                vergleich.Text = Sprache.T(gleich ? "stimmt mit {0} überein · {1}" : "stimmt NICHT mit {0} überein · {1}", VERFAHREN[pos], hinter);
                tipp.SetToolTip(vergleich, Sprache.T("Soll aus {0} im selben Ordner. Übereinstimmung heißt: beide gehören zusammen – nicht, dass sie echt sind. Vergleichen Sie mit der Prüfsumme der Download-Seite.", sollBeilage.Beilage));
                hashReihen[pos].Feld.Zustand = gleich ? 0 : 4;
                return;
            }
            if (gleich)
            { vergleich.Art = 2;
                // Only a SHA256 match from the manifest claims an original; other sources report a
                // plain match.
                vergleich.Text = Sprache.T(sollQuelle == "Manifest" && pos == 2
                    ? "stimmt mit SHA256 überein · laut Manifest: Original von IxreTor"
                    : "stimmt mit {0} überein", VERFAHREN[pos]);
                tipp.SetToolTip(vergleich, "");
                hashReihen[pos].Feld.Zustand = 2;
                return; }
            vergleich.Art = 4;
            vergleich.Text = Sprache.T(sollQuelle == "Manifest" && pos == 2
                ? "stimmt NICHT mit SHA256 überein · laut Manifest: kein Original"
                : "stimmt NICHT mit {0} überein", VERFAHREN[pos]);
            tipp.SetToolTip(vergleich, ""); hashReihen[pos].Feld.Zustand = 4;
        }

        internal static string Beilagequelle(string beilage, bool einzel)
        {
            // A single-file sidecar is named by its extension, a shared list by its file name.
            return einzel ? Sprache.T("aus {0}-Datei", Path.GetExtension(beilage)) : Sprache.T("aus {0}", beilage);
        }

        private string Vergleichsquelle()
        {
            // Source label for the copied comparison: the sidecar's name, the manifest, or typed.
            if (txtVergleich.Text.Trim().Length == 0) return "";
            if (sollQuelle == "Beilage" && pruefung != null && pruefung.Beilage != null)
                return Sprache.T("Soll aus {0}", pruefung.Beilage.Beilage);
            return Sprache.T(sollQuelle == "Manifest" ? "laut Manifest" : "eingegeben");
        }

        // Prüfmodus: Bericht und Bildschuss schreiben, dann schliessen
        private void Pruefschritt()
        {
            // Runs only in Pruefmodus and only once. It waits until the pre-pass is shown and
            // either it failed or hashes and signature are shown, then lets one more tick pass to
            // record zeitFertig and optionally show the short explanation, and only then writes
            // report and screenshot and closes.
            if (!aufruf.Pruefmodus || erledigt) return;
            bool da = vorGezeigt && (!pfadOk || (hashGezeigt && sigDa));
            if (!da) return;
            if (zeitFertig < 0)
            {
                zeitFertig = Programm.Sek();
                if (aufruf.Zustand == "kurzdeutung" && kurzdeutung.Length > 0)
                    Melde(kurzdeutung, 8000);
                return;
            }
            erledigt = true;
            if (aufruf.Bericht.Length > 0)
            {
                // The report is the block text plus key=value lines with timings in seconds,
                // layout values and origin data in invariant format.
                StringBuilder b = new StringBuilder(Blocktext());
                b.Append("Zeit.Fenster=").Append(zeitFenster.ToString("0.000", INV)).Append("\r\n");
                b.Append("Zeit.Signatur=").Append((pruefung == null ? -1 : pruefung.ZeitSignatur).ToString("0.000", INV)).Append("\r\n");
                b.Append("Zeit.Status=").Append((pruefung == null ? -1 : pruefung.ZeitStatus).ToString("0.000", INV)).Append("\r\n");
                b.Append("Zeit.Fertig=").Append(zeitFertig.ToString("0.000", INV)).Append("\r\n");
                b.Append("Zeit.Rechnen=").Append((lauf == null ? 0 : lauf.Sekunden).ToString("0.000", INV)).Append("\r\n");
                b.Append("Fenster.Luft=").Append(luft.ToString("0.00", INV)).Append("\r\n");
                b.Append("Fenster.Frei=").Append(frei.ToString("0", INV)).Append("\r\n");
                b.Append("Fenster.Hoehe=").Append((Hoehe(luft) + INFO).ToString("0", INV)).Append("\r\n");
                b.Append("Fenster.Rollt=").Append(rollt ? "1" : "0").Append("\r\n");
                b.Append("Fenster.Fuss=").Append(fuss != null && lblRecht != null && lblRecht.Visible
                    && lblRecht.Text.Length > 0 ? "1" : "0").Append("\r\n");
                b.Append("Fenster.Status=").Append(kStatus != null && statusfeld != null
                    && lblHaupt != null && lblHaupt.Parent == statusfeld ? "1" : "0").Append("\r\n");
                b.Append("Fenster.Faktor=").Append(Thema.Faktor.ToString("0.00", INV)).Append("\r\n");
                Herkunft h = pruefung != null ? pruefung.Herkunft : null;
                b.Append("Herkunft.Zone=").Append((h == null ? -1 : h.Zone).ToString(INV)).Append("\r\n");
                b.Append("Herkunft.Host=").Append(h == null ? "" : Sichtbar(h.Host)).Append("\r\n");
                Ausgabe.Schreibe(aufruf.Bericht, b.ToString());
            }
            if (aufruf.Bild.Length > 0)
            {
                // Refresh and Update force painting so the screenshot shows the final state.
                Refresh();
                this.Update();
                // When requested, the screenshot shows a settings or help window opened without
                // activation instead of the main window; it is disposed even if saving fails.
                if (aufruf.Einstellungen || aufruf.Hilfe)
                {
                    Dialogfenster d = aufruf.Einstellungen ? (Dialogfenster)new Einstellungsfenster(this)
                                                           : new Hilfefenster(this, aufruf);
                    try
                    {
                        d.OhneAktivierung = true;
                        d.Show(this);
                        d.Refresh();
                        d.Update();
                        Bildschuss.Warte();
                        Bildschuss.Speichere(d, aufruf.Bild);
                        d.Close();
                    }
                    finally { d.Dispose(); }
                }
                else { Bildschuss.Warte(); Bildschuss.Speichere(this, aufruf.Bild); }
            }
            // Closing after report and screenshot ends the check run.
            Close();
        }
    }
}
