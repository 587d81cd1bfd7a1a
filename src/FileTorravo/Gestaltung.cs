/*
 * Custom-painted WinForms controls for the narrow side bars and the status area, plus a window
 * capture written out as PNG. Each control first fills its background with a theme colour and then
 * paints on top of it. Leistenknopf runs one paint sequence that calls the virtual hooks Feld,
 * Glyphfarbe and MaleGrund; Modusknopf overrides them to square the field, dim inactive glyphs and
 * light up the active choice. Bildschuss.Warte lets pending messages and composition run, so a
 * following Speichere call captures the window as currently drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using V = ZenlaLia.Nativ;

namespace FileTorravo
{
    #region Schaufläche

    /// <summary>
    ///   Seitenleiste mit dem senkrecht gesetzten Schriftzug,
    ///   der um <c>Unten</c> über der Unterkante steht.
    /// </summary>
    class Schriftleiste : ZenlaLia.Leiste
    {
        public string Schrift = "File-TorraVo";
        /// <summary>
        /// Unten goes through Thema.S before it sets the gap between the bottom of the rotated text
        /// and the control's lower edge.
        /// </summary>
        public float  Unten   = 58f;
        public float  Schriftgrad = 16f;

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            // The whole bar is filled first, so every area outside the rotated text bitmap matches
            // the bar colour.
            using (SolidBrush b = new SolidBrush(ZenlaLia.Thema.Leiste))
                g.FillRectangle(b, 0, 0, Width, Height);

            // With null or empty text only the background is painted.
            if (String.IsNullOrEmpty(Schrift))
                return;

            using (Font f = new Font(ZenlaLia.Thema.Schriftart(Schriftgrad,false,false),
                                     FontStyle.Bold))
            {
                // geradeaus setzen, dann in die Lesrichtung der Seitenleiste drehen
                int b = ZenlaLia.Thema.Breite(Schrift, f);
                int h = f.Height;

                // Math.Max(1, …) keeps the Bitmap constructor away from a zero size, which it
                // rejects. The extra 4 pixels leave 2 on each side, since the text is drawn at x =
                // 2 with width b + 2.
                using (Bitmap tafel = new Bitmap(Math.Max(1,b+4), Math.Max(1,h),
                                                 System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    using (Graphics a = Graphics.FromImage(tafel))
                    {
                        // The bitmap is filled with the bar colour, so the text's smoothed edges
                        // blend against that colour rather than against transparent pixels.
                        using (SolidBrush s = new SolidBrush(ZenlaLia.Thema.Leiste))
                            a.FillRectangle(s, 0, 0, tafel.Width, tafel.Height);

                        TextRenderer.DrawText(a, Schrift, f, new Rectangle(2,0,b+2,h),
                                              Color.White,
                                              TextFormatFlags.NoPrefix |
                                              TextFormatFlags.SingleLine |
                                              TextFormatFlags.Left |
                                              TextFormatFlags.VerticalCenter |
                                              TextFormatFlags.NoPadding);
                    }
                    // Rotate270 turns the horizontal text so it reads upward, and it swaps the
                    // bitmap's width and height: for example, 120×22 becomes 22×120.
                    tafel.RotateFlip(RotateFlipType.Rotate270FlipNone);

                    // This centres the text horizontally and puts its bottom Thema.S(Unten) above
                    // the lower edge. With Height 600, tafel.Height 120 and Thema.S(Unten) at 58,
                    // y = 600 − 58 − 120 = 422.
                    g.DrawImageUnscaled(tafel, (Width-tafel.Width)/2,
                                        Height - ZenlaLia.Thema.S(Unten) - tafel.Height);
                }
            }
        }
    }

    /// <summary>
    ///   Eine Taste in den schmalen Leisten – ungerahmt, mit hellem Schimmer
    ///   beim Überfahren und weißer Glyphe.
    /// </summary>
    class Leistenknopf : ZenlaLia.Zeichenknopf
    {
        /// <summary>
        /// Set by OnMouseEnter and OnMouseLeave and read in OnPaint to decide on the hover fill.
        /// </summary>
        bool ueber;

        /// <summary>
        /// Area used for the hover fill, the focus frame and glyph placement. The base class uses
        /// the whole client area.
        /// </summary>
        protected virtual Rectangle Feld
        { get { return new Rectangle(0, 0, Width, Height); } }

        protected virtual Color Glyphfarbe
        {
            get
            {
                if(!Enabled || Gesperrt)
                    return Color.FromArgb(160,255,255,255);

                return Color.White;
            }
        }

        /// <summary>
        /// Hook that runs after the background and before the hover fill. The base version draws
        /// nothing.
        /// </summary>
        protected virtual void MaleGrund(Graphics g) { }

        protected override void OnMouseEnter(EventArgs e)
        { base.OnMouseEnter(e); ueber=true;  Invalidate(); }

        protected override void OnMouseLeave(EventArgs e)
        { base.OnMouseLeave(e); ueber=false; Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            using (SolidBrush b = new SolidBrush(ZenlaLia.Thema.Leiste))
                g.FillRectangle(b, 0, 0, Width, Height);

            g.SmoothingMode = SmoothingMode.AntiAlias;

            Rectangle r = Feld;
            // The rectangle is shifted by half a pixel and shrunk by one, so antialiased rounded
            // shapes stay inside the field.
            RectangleF fl = new RectangleF(r.X+0.5f, r.Y+0.5f, r.Width-1f, r.Height-1f);

            // MaleGrund runs before the hover fill, so the hover shimmer lies on top of any
            // highlight drawn here.
            MaleGrund(g);

            if(ueber && Enabled && !Gesperrt)
                ZenlaLia.Thema.Fuelle(g, fl, ZenlaLia.Thema.F(4f),
                                         Color.FromArgb(56,255,255,255));

            if(Focused && ShowFocusCues)
                ZenlaLia.Sperre.Fokus(g,
                    new RectangleF(fl.X+1, fl.Y+1, fl.Width-2, fl.Height-2),
                    ZenlaLia.Thema.F(4f));

            Color fg = Glyphfarbe;

            // The system glyph is used only when one is set and Systemzeichen.Da holds; otherwise
            // the Bild pictogram is drawn. Smoothing is turned off for the glyph path.
            if(Glyphe != V.GLYPH.BLANK && ZenlaLia.Systemzeichen.Da)
            {
                g.SmoothingMode = SmoothingMode.None;
                ZenlaLia.Systemzeichen.Male(g, Glyphe, r, fg,
                                               ZenlaLia.Thema.S(16f));
            }
            else
            {
                // The pictogram is a w×w square centred in the field: with a 40×40 field and w =
                // 18 it starts at (11, 11). Its line width never drops below 1.2.
                float w = ZenlaLia.Thema.F(18f);
                ZenlaLia.Piktogramm.Male(g, Bild,
                    new RectangleF(r.X+(r.Width-w)/2f, r.Y+(r.Height-w)/2f, w, w),
                    fg, Math.Max(1.2f,ZenlaLia.Thema.F(1.4f)));
            }
        }
    }

    /// <summary>
    ///   Wahlknopf in der linken Seitenleiste – die gewählte Weise steht ins Licht.
    /// </summary>
    class Modusknopf : Leistenknopf
    {
        bool aktiv;

        public bool Aktiv
        {
            get { return aktiv; }
            // The control repaints only when the value actually changes.
            set { if(aktiv!=value) { aktiv=value; Invalidate(); } }
        }

        protected override Rectangle Feld
        {
            get
            {
                // The field is the largest centred square: with Width 48 and Height 40, k = 40 and
                // the field is (4, 0, 40, 40).
                int k = Math.Min(Width,Height);
                return new Rectangle((Width-k)/2, (Height-k)/2, k, k);
            }
        }

        protected override Color Glyphfarbe
        {
            get
            {
                // The alpha is 102 when disabled or Gesperrt, 166 when inactive, and the glyph is
                // fully white when active.
                if(Gesperrt || !Enabled) return Color.FromArgb(102,255,255,255);
                return aktiv ? Color.White : Color.FromArgb(166,255,255,255);
            }
        }

        protected override void MaleGrund(Graphics g)
        {
            if(!aktiv) return;

            Rectangle r = Feld;

            // etwas mehr Licht im Feld …
            ZenlaLia.Thema.Fuelle(g,
                new RectangleF(r.X+0.5f, r.Y+0.5f, r.Width-1f, r.Height-1f),
                ZenlaLia.Thema.F(4f), Color.FromArgb(31,255,255,255));

            // … und am linken Rand ein kurzer senkrechter Balken als Markierung
            float h = ZenlaLia.Thema.F(16f), w = ZenlaLia.Thema.F(3f);
            // The marker is placed against the control's left edge, not Feld's, and centred
            // vertically in the control. A radius of w/2 rounds both ends.
            ZenlaLia.Thema.Fuelle(g,
                new RectangleF(0, (Height-h)/2f, w, h), w/2f, Color.White);
        }
    }

    /// <summary>
    ///   Textverweis ohne Unterstreichung; bei Fokus umrandet ein
    ///   gerundeter Rahmen den Text.
    /// </summary>
    class StillerVerweis : ZenlaLia.Verweis
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            // Null text is treated as empty, so the text and length calls below always get a
            // string.
            string t = Text ?? "";
            ZenlaLia.Thema.Schreibe(e.Graphics, t, Font, ClientRectangle,
                                       ForeColor, false, false);

            // The focus frame is drawn only for non-empty text that has focus with focus cues
            // shown.
            if(t.Length==0 || !Focused || !ShowFocusCues) return;

            // b is capped at Width, so long text cannot widen the frame beyond the control. The
            // frame starts Thema.F(4) left of the origin, so part of it may fall outside the
            // painted area.
            int b = Math.Min(Width, ZenlaLia.Thema.Breite(t, Font));
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            ZenlaLia.Sperre.Fokus(e.Graphics,
                new RectangleF(-ZenlaLia.Thema.F(4f)+0.5f, 1.5f,
                               b+ZenlaLia.Thema.F(8f)-1, Height-3),
                ZenlaLia.Thema.F(4f));
        }
    }

    /// <summary>
    ///   Statusfeld: gerundete Fläche im Feldton mit feinem Rand,
    ///   nicht anwählbar.
    /// </summary>
    class Statusfeld : Control
    {
        public Statusfeld()
        {
            // Double buffering with UserPaint avoids flicker. ResizeRedraw repaints the whole
            // control on resize, because the rounded border depends on its size.
            SetStyle(ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.AllPaintingInWmPaint  |
                     ControlStyles.UserPaint             |
                     ControlStyles.ResizeRedraw, true);
            // Turning off selection and TabStop keeps the control out of keyboard focus.
            SetStyle(ControlStyles.Selectable, false);
            TabStop   = false;
            BackColor = ZenlaLia.Thema.Feld;
        }

        /// <summary>
        /// Re-reads the theme's field colour. Invalidate(true) repaints child controls as well.
        /// </summary>
        public void Faerbe()
        { BackColor = ZenlaLia.Thema.Feld; Invalidate(true); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            // The corners outside the rounded shape show Thema.Grund(this); the rounded field and
            // its outline are drawn over it.
            using (SolidBrush b = new SolidBrush(ZenlaLia.Thema.Grund(this)))
                g.FillRectangle(b, 0, 0, Width, Height);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            RectangleF fl = new RectangleF(0.5f,0.5f, Width-1,Height-1);

            ZenlaLia.Thema.Fuelle  (g, fl, ZenlaLia.Thema.F(4f), ZenlaLia.Thema.Feld);
            ZenlaLia.Thema.Umriss  (g, fl, ZenlaLia.Thema.F(4f),
                                       ZenlaLia.Thema.FeldRand, 1f);
        }
    }

    #endregion

    #region Bildschuss

    /// <summary>
    ///   Fensteraufnahme über <c>PrintWindow</c>, auf den sichtbaren Rahmen
    ///   beschnitten und als PNG an den gewählten Pfad geschrieben.
    /// </summary>
    static class Bildschuss
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool PrintWindow(nint h,nint dc,int flags);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool GetWindowRect(nint h,out V.RECT r);
        [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
        static extern int DwmGetWindowAttribute(nint h,int attr,out V.RECT r,int laenge);
        [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
        static extern int DwmFlush();

        /// <summary>
        ///   Lässt ausstehende Nachrichten und die Bildkomposition durchlaufen,
        ///   bevor das Fenster aufgenommen wird.
        /// </summary>
        public static void Warte()
        {
            // Any exception from these calls is swallowed, and the short sleep allows extra time
            // before the capture.
            try{ Application.DoEvents(); DwmFlush(); DwmFlush(); }catch{}
            System.Threading.Thread.Sleep(50);
        }

        public static void Speichere(Form f, string pfad)
        {
            V.RECT rand;
            // A failed window-rectangle query ends the capture with an IOException before any
            // bitmap is created.
            if(!GetWindowRect(f.Handle, out rand))
                throw new System.IO.IOException("Fensterlage nicht lesbar");

            // The bitmap is sized to the full rectangle returned by GetWindowRect.
            int b = rand.R-rand.L, h = rand.B-rand.T;

            using(Bitmap bmp = new Bitmap(b,h,System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using(Graphics g = Graphics.FromImage(bmp))
                {
                    // The device context has to be released before the Graphics object is used or
                    // disposed. The finally block releases it even if PrintWindow throws.
                    nint dc = g.GetHdc();
                    try{ PrintWindow(f.Handle, dc, 2); }
                    finally{ g.ReleaseHdc(dc); }
                }

                // The crop defaults to the whole bitmap. When the DWM query returns 0, its
                // rectangle is moved into bitmap coordinates by subtracting the window origin,
                // clipped to the bitmap, and used only if non-empty. For example, window left 100
                // and visible left 107 give s.X = 7.
                Rectangle ausschnitt = new Rectangle(0,0,b,h);
                V.RECT sicht;
                if(DwmGetWindowAttribute(f.Handle, 9, out sicht, 16) == 0)
                {
                    Rectangle s = Rectangle.FromLTRB(sicht.L-rand.L, sicht.T-rand.T,
                                                     sicht.R-rand.L, sicht.B-rand.T);
                    s.Intersect(ausschnitt);
                    if(s.Width>0 && s.Height>0) ausschnitt = s;
                }

                string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(pfad));
                if(!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);

                // Cloning to 24bpp drops the alpha channel, so the PNG carries no transparency.
                using(Bitmap zugeschnitten = bmp.Clone(ausschnitt, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                using(System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    zugeschnitten.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    // The PNG is fully encoded in memory before Ausgabe.Schreibe receives the
                    // bytes.
                    Ausgabe.Schreibe(pfad, ms.ToArray());
                }
            }
        }
    }

    #endregion
}
