using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZenlaLia;

namespace FileTorravo
{
    // Das Fenstersymbol im laufenden Design: ein Schild mit Haken auf einer gerundeten Fläche
    // in der Akzentfarbe. Gezeichnet statt eingebettet, damit es dem Design folgt.
    internal static class Fenstersymbol
    {
        private const int WM_SETICON = 0x0080, ICON_SMALL = 0;

        // Setzt das kleine (16) und das große (32) Symbol neu und gibt die alten frei
        public static void Setze(Form form, ref Icon klein, ref Icon gross)
        {
            Icon neuKlein = Symbol(Thema.S(16f)), neuGross = Symbol(Thema.S(32f));
            form.Icon = neuGross;
            // Windows leitet das kleine Symbol sonst aus dem großen ab; unter Mono (X11) gibt es
            // nur das eine Symbol der Form.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && form.IsHandleCreated)
                Nativ.SendMessage(form.Handle, WM_SETICON, new IntPtr(ICON_SMALL), neuKlein.Handle);
            // Erst nach dem Tausch freigeben, solange zeigt das Fenster noch auf die alten
            Icon altKlein = klein, altGross = gross;
            klein = neuKlein;
            gross = neuGross;
            if (altKlein != null) altKlein.Dispose();
            if (altGross != null) altGross.Dispose();
        }

        // Ein Symbol von px mal px Bildpunkten
        private static Icon Symbol(int px)
        {
            using (Bitmap b = new Bitmap(px, px, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(Color.Transparent);
                    Thema.Glatt(g);
                    float rand = Math.Max(0.5f, px / 32f);
                    RectangleF r = new RectangleF(rand, rand, px - 2 * rand, px - 2 * rand);
                    Thema.Fuelle(g, r, px * 0.22f, Thema.Akzent);
                    RectangleF innen = RectangleF.Inflate(r, -px * 0.08f, -px * 0.08f);
                    Piktogramm.Male(g, "schild", innen, Thema.AufAkzent, Math.Max(1.2f, px / 11f));
                }
                return AlsIcon(b);
            }
        }

        // Baut eine ICO-Datei mit einem 32-Bit-Bild im Speicher. Icon.FromHandle(GetHicon())
        // ginge auch, doch auf Windows gehört der Handle dann niemandem und bleibt liegen;
        // ICO mit PNG-Inhalt liest Mono nicht. Dieses Icon besitzt seine Daten selbst.
        private static Icon AlsIcon(Bitmap b)
        {
            int n = b.Width;
            int zeile = n * 4, maske = (n + 31) / 32 * 4 * n;
            byte[] punkte = new byte[zeile * n];
            BitmapData d = b.LockBits(new Rectangle(0, 0, n, n), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                // BGRA wie im Bitmap, aber von unten nach oben
                for (int y = 0; y < n; y++)
                    Marshal.Copy(IntPtr.Add(d.Scan0, y * d.Stride), punkte, (n - 1 - y) * zeile, zeile);
            }
            finally { b.UnlockBits(d); }

            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter w = new BinaryWriter(ms);
                // ICONDIR: reserviert, Typ 1 (Symbol), ein Bild
                w.Write((short)0); w.Write((short)1); w.Write((short)1);
                // ICONDIRENTRY: 0 steht für 256
                w.Write((byte)(n >= 256 ? 0 : n)); w.Write((byte)(n >= 256 ? 0 : n));
                w.Write((byte)0); w.Write((byte)0); w.Write((short)1); w.Write((short)32);
                w.Write(40 + punkte.Length + maske); w.Write(6 + 16);
                // BITMAPINFOHEADER: doppelte Höhe für Farbbild und UND-Maske
                w.Write(40); w.Write(n); w.Write(2 * n); w.Write((short)1); w.Write((short)32);
                w.Write(0); w.Write(punkte.Length + maske); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
                w.Write(punkte);
                // Leere Maske: die Durchsicht kommt aus dem Alphakanal
                w.Write(new byte[maske]);
                w.Flush();
                ms.Position = 0;
                return new Icon(ms);
            }
        }
    }
}
