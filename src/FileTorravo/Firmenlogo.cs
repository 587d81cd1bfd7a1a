/*
 * Draws the company wordmark as a control. An embedded PNG is loaded once into a static bitmap
 * that every instance shares, and a recolored copy for the dark theme is made right after loading.
 * OnPaint picks the light or dark bitmap from the theme flag and stretches it over the whole
 * client area, and callers size the control from Seitenverhaeltnis.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZenlaLia;

namespace FileTorravo {

    // Firmenschriftzug für den Info-Dialog. Die Datei liegt als PNG eingebettet; fuer das dunkle
    // Thema wird eine umgefaerbte Fassung erzeugt, statt eine eigene Datei mitzuliefern.
    internal class Firmenlogo : Control {

        public const double HOEHE = 40;

        private static Bitmap hell, dunkel;

        public Firmenlogo() {
            // Double buffering with all painting in WM_PAINT avoids flicker, and ResizeRedraw
            // repaints the stretched image whenever the size changes.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            TabStop = false;
            AccessibleRole = AccessibleRole.Graphic;
            AccessibleName = "Beispielfirma AG";
        }

        // Seitenverhaeltnis der Marke (2,57:1), damit der Aufrufer die Breite ausrechnen kann:
        // die Höhe steht per Sollmaß fest, die Breite ergibt sich daraus
        public double Seitenverhaeltnis {
            get {
                var b = Bild(false);
                // Falls back to 2.57 when the resource could not be loaded; otherwise it is width
                // over height, e.g. 514 by 200 pixels gives 2.57.
                return b == null || b.Height <= 0 ? 2.57 : (double)b.Width / b.Height;
            }
        }

        private static Bitmap Bild(bool imDunkeln) {
            // Loads only while the light bitmap is missing, so a failed load is tried again on the
            // next call; the dark copy is derived in the same pass, so both bitmaps exist
            // together.
            if (hell == null) {
                try {
                    using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("FileTorravo.logo.png"))
                    if (s != null) {
                        using (Image bit = Image.FromStream(s)) hell = new Bitmap(bit);
                    }
                } catch {
                }
                if (hell == null) return null;
                dunkel = Umgefaerbt(hell, ColorTranslator.FromHtml("#5AB4FF"));
            }
            return imDunkeln ? dunkel : hell;
        }

        // ersetzt alle sichtbaren Pixel, deren Blauanteil den Rotanteil deutlich uebersteigt,
        // durch die angegebene Farbe
        private static Bitmap Umgefaerbt(Bitmap q, Color ziel) {
            // Drawing into a new 32-bit ARGB bitmap gives a known layout of four bytes per pixel,
            // whatever format the PNG had.
            var k = new Bitmap(q.Width, q.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(k)) g.DrawImageUnscaled(q, 0, 0);
            var daten = k.LockBits(new Rectangle(0, 0, k.Width, k.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try {
                // Stride can be negative for bottom-up bitmaps, hence Abs; the buffer spans every
                // row including its padding.
                int laenge = Math.Abs(daten.Stride) * k.Height;
                var puffer = new byte[laenge];
                Marshal.Copy(daten.Scan0, puffer, 0, laenge);
                for (int i = 0; i + 3 < laenge; i += 4) {
                    // BGRA
                    int b = puffer[i], r = puffer[i + 2];
                    int a = puffer[i + 3];
                    // Only visible pixels whose blue exceeds red by more than 60 are replaced, and
                    // alpha is kept: B=200, R=100 is recolored, while B=150, R=100 stays.
                    if (a > 0 && b > r + 60) {
                        puffer[i + 0] = ziel.B;
                        puffer[i + 1] = ziel.G;
                        puffer[i + 2] = ziel.R;
                    }
                }
                Marshal.Copy(puffer, 0, daten.Scan0, laenge);
            } finally {
                k.UnlockBits(daten);
            }
            return k;
        }

        protected override void OnPaint(PaintEventArgs e) {
            // The background is filled first so that transparent parts of the logo show the theme
            // background, and it is painted even when no image is available.
            using (var pinsel = new SolidBrush(Thema.Grund(this))) e.Graphics.FillRectangle(pinsel, ClientRectangle);
            var q = Bild(ZenlaLia.Thema.Dunkel);
            if (q == null) return;
            e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            e.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            e.Graphics.DrawImage(q, ClientRectangle);
        }
    }
}
