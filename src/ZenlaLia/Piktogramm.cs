/*
 * Draws named line-art pictograms into any rectangle with GDI+, and can also render them as
 * standalone square bitmaps. Every shape is given in fractions of the target rectangle, which P
 * and R turn into real coordinates, so one definition scales to any size. Male picks a shape by
 * its exact name and draws it with one round-capped pen from Stift and one solid brush of the same
 * color, switching the Graphics to anti-aliasing for the duration. Bild wraps Male when a fresh
 * bitmap is needed instead of an existing surface, and derives the stroke width from the pixel
 * size.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZenlaLia
{
    public static class Piktogramm
    {
        /// <summary>
        /// Maps a fractional position inside r to absolute coordinates. Example: r = (10, 20, 40,
        /// 40), x = 0.5, y = 0.25 gives (30, 30). Values outside 0..1 land outside r, which some
        /// shapes rely on.
        /// </summary>
        private static PointF P(RectangleF r, float x, float y)
        {
            return new PointF(r.X + r.Width * x, r.Y + r.Height * y);
        }

        /// <summary>
        /// Same mapping as P but for a box: the origin is scaled like P, and the width and height
        /// become fractions of r's size. Example: r = (0, 0, 32, 32) with (0.25, 0.25, 0.5, 0.5)
        /// gives (8, 8, 16, 16).
        /// </summary>
        private static RectangleF R(RectangleF r, float x, float y, float w, float h)
        {
            return new RectangleF(r.X + r.Width * x, r.Y + r.Height * y,
                r.Width * w, r.Height * h);
        }

        /// <summary>
        /// Builds the pen for every stroke in Male. Round caps matter: the near-zero-length lines
        /// in "warnung" and "info" only show up as dots because of them. The caller owns the
        /// returned pen and disposes it.
        /// </summary>
        private static Pen Stift(System.Drawing.Color c, float breite)
        {
            Pen s = new Pen(c, breite);
            s.StartCap = LineCap.Round;
            s.EndCap = LineCap.Round;
            s.LineJoin = LineJoin.Round;
            return s;
        }

        /// <summary>
        /// Draws a V-shaped arrowhead with its tip at the fractional point (x, y), pointing along
        /// (dx, dy). The arm length l is a fraction of r, and each arm spreads sideways by 0.6
        /// times l. Width and height are scaled separately, so on a non-square r the head stretches
        /// with it.
        /// </summary>
        private static void Pfeilspitze(Graphics g, Pen s, RectangleF r,
            float x, float y, float dx, float dy, float l)
        {
            float len = (float)System.Math.Sqrt(dx * dx + dy * dy);
            // A zero direction has no heading, and normalising it would divide by zero and give
            // NaN coordinates, so nothing is drawn.
            if (len == 0f) return;
            dx /= len;
            dy /= len;
            PointF p = P(r, x, y);
            // Each arm end is the tip moved back along the unit direction and sideways along its
            // perpendicular, with the two arms using opposite sideways signs. Example from
            // "ruhezustand": dx = 0, dy = 1, l = 0.14 puts both ends 0.14 of the height above the
            // tip, at ±0.084 of the width, forming a downward-pointing V.
            g.DrawLine(s, p, new PointF(p.X - (dx * l - dy * l * 0.6f) * r.Width,
                p.Y - (dy * l + dx * l * 0.6f) * r.Height));
            g.DrawLine(s, p, new PointF(p.X - (dx * l + dy * l * 0.6f) * r.Width,
                p.Y - (dy * l - dx * l * 0.6f) * r.Height));
        }

        /// <summary>
        /// Draws the pictogram called name into r, with stroke colour c and pen width breite in
        /// device units. Names are matched exactly and case-sensitively. An unknown name draws
        /// nothing but still leaves the smoothing mode as it found it. A null or empty name returns
        /// before the Graphics is touched.
        /// </summary>
        public static void Male(Graphics g, string name, RectangleF r,
            System.Drawing.Color c, float breite)
        {
            if (string.IsNullOrEmpty(name)) return;
            // The caller's smoothing mode is saved so it can be put back at the end, which keeps
            // the anti-aliasing switch from leaking into the caller's later drawing.
            SmoothingMode alt = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // One pen and one brush serve the whole call. The brush is only used by cases that
            // fill dots or bars, and both are disposed when the switch finishes.
            using (Pen s = Stift(c, breite))
            using (SolidBrush f = new SolidBrush(c))
            {
                switch (name)
                {
                    case "benutzer":
                        g.DrawEllipse(s, R(r, 0.33f, 0.14f, 0.34f, 0.34f));
                        // GDI+ angles run clockwise from the positive x axis, so a start of 180
                        // with a sweep of 180 traces the upper half of this circle.
                        g.DrawArc(s, R(r, 0.15f, 0.55f, 0.7f, 0.7f), 180f, 180f);
                        break;
                    case "domaene":
                        g.DrawEllipse(s, R(r, 0.12f, 0.12f, 0.76f, 0.76f));
                        g.DrawLine(s, P(r, 0.12f, 0.5f), P(r, 0.88f, 0.5f));
                        g.DrawEllipse(s, R(r, 0.35f, 0.12f, 0.3f, 0.76f));
                        break;
                    case "entra":
                        // Three half arcs of different sizes, left half (90 to 270), top half and
                        // right half (270 to 450), are closed off by a straight base line.
                        g.DrawArc(s, R(r, 0.14f, 0.42f, 0.36f, 0.36f), 90f, 180f);
                        g.DrawArc(s, R(r, 0.3f, 0.26f, 0.44f, 0.44f), 180f, 180f);
                        g.DrawArc(s, R(r, 0.54f, 0.44f, 0.32f, 0.32f), 270f, 180f);
                        g.DrawLine(s, P(r, 0.32f, 0.78f), P(r, 0.7f, 0.78f));
                        break;
                    case "modell":
                        // The path from Thema.Rund is built from this box and a radius of 6% of
                        // r's width, and it is disposed right after it is drawn. The other
                        // Thema.Rund cases follow the same pattern with their own boxes and radii.
                        using (GraphicsPath p = Thema.Rund(R(r, 0.2f, 0.22f, 0.6f, 0.4f),
                            r.Width * 0.06f)) g.DrawPath(s, p);
                        g.DrawLine(s, P(r, 0.1f, 0.74f), P(r, 0.9f, 0.74f));
                        break;
                    case "serie":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.12f, 0.3f, 0.76f, 0.4f),
                            r.Width * 0.06f)) g.DrawPath(s, p);
                        // Four evenly spaced bars at x = 0.26, 0.42, 0.58 and 0.74, inside the
                        // 0.12 to 0.88 box.
                        for (int i = 0; i < 4; i++)
                            g.DrawLine(s, P(r, 0.26f + i * 0.16f, 0.4f),
                                P(r, 0.26f + i * 0.16f, 0.6f));
                        break;
                    case "cpu":
                        g.DrawRectangle(s, r.X + r.Width * 0.27f, r.Y + r.Height * 0.27f,
                            r.Width * 0.46f, r.Height * 0.46f);
                        g.DrawRectangle(s, r.X + r.Width * 0.4f, r.Y + r.Height * 0.4f,
                            r.Width * 0.2f, r.Height * 0.2f);
                        // Three pins per side at k = 0.36, 0.50 and 0.64. Each pin runs from 0.12
                        // to the outer square's edge at 0.27 or 0.73, so pins meet the square on
                        // all four sides.
                        for (int i = 0; i < 3; i++)
                        {
                            float k = 0.36f + i * 0.14f;
                            g.DrawLine(s, P(r, k, 0.12f), P(r, k, 0.27f));
                            g.DrawLine(s, P(r, k, 0.73f), P(r, k, 0.88f));
                            g.DrawLine(s, P(r, 0.12f, k), P(r, 0.27f, k));
                            g.DrawLine(s, P(r, 0.73f, k), P(r, 0.88f, k));
                        }
                        break;
                    case "ram":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.1f, 0.3f, 0.8f, 0.36f),
                            r.Width * 0.05f)) g.DrawPath(s, p);
                        for (int i = 0; i < 3; i++)
                            g.DrawLine(s, P(r, 0.3f + i * 0.2f, 0.4f),
                                P(r, 0.3f + i * 0.2f, 0.56f));
                        g.DrawLine(s, P(r, 0.22f, 0.66f), P(r, 0.22f, 0.76f));
                        g.DrawLine(s, P(r, 0.78f, 0.66f), P(r, 0.78f, 0.76f));
                        break;
                    case "datentraeger":
                        // The top ellipse is drawn whole, while the middle and bottom ones are
                        // drawn only as lower halves (0 to 180) so that they read as seams on a
                        // cylinder.
                        g.DrawEllipse(s, R(r, 0.18f, 0.12f, 0.64f, 0.24f));
                        g.DrawLine(s, P(r, 0.18f, 0.24f), P(r, 0.18f, 0.76f));
                        g.DrawLine(s, P(r, 0.82f, 0.24f), P(r, 0.82f, 0.76f));
                        g.DrawArc(s, R(r, 0.18f, 0.64f, 0.64f, 0.24f), 0f, 180f);
                        g.DrawArc(s, R(r, 0.18f, 0.4f, 0.64f, 0.24f), 0f, 180f);
                        break;
                    case "netz":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.14f, 0.18f, 0.72f, 0.46f),
                            r.Width * 0.05f)) g.DrawPath(s, p);
                        g.DrawLine(s, P(r, 0.5f, 0.64f), P(r, 0.5f, 0.82f));
                        g.DrawLine(s, P(r, 0.3f, 0.82f), P(r, 0.7f, 0.82f));
                        break;
                    case "wlan":
                        // Both arcs start at 215 and sweep 110, which centres them on 270,
                        // straight up. They are concentric around (0.5, 0.62), and the filled dot
                        // sits just below that centre.
                        g.DrawArc(s, R(r, 0.08f, 0.2f, 0.84f, 0.84f), 215f, 110f);
                        g.DrawArc(s, R(r, 0.26f, 0.38f, 0.48f, 0.48f), 215f, 110f);
                        g.FillEllipse(f, R(r, 0.44f, 0.7f, 0.12f, 0.12f));
                        break;
                    case "wwan":
                        g.DrawLine(s, P(r, 0.5f, 0.34f), P(r, 0.5f, 0.86f));
                        // The smaller arcs cover left (135 to 225) and right (315 to 45) wedges of
                        // one circle. The larger pair uses a box starting at y = -0.02, so it
                        // reaches slightly above r.
                        g.DrawArc(s, R(r, 0.3f, 0.14f, 0.4f, 0.4f), 135f, 90f);
                        g.DrawArc(s, R(r, 0.3f, 0.14f, 0.4f, 0.4f), 315f, 90f);
                        g.DrawArc(s, R(r, 0.14f, -0.02f, 0.72f, 0.72f), 140f, 80f);
                        g.DrawArc(s, R(r, 0.14f, -0.02f, 0.72f, 0.72f), 320f, 80f);
                        break;
                    // "vpn" and "schloss" run identical drawing code and look the same.
                    case "vpn":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.22f, 0.46f, 0.56f, 0.4f),
                            r.Width * 0.06f)) g.DrawPath(s, p);
                        g.DrawArc(s, R(r, 0.32f, 0.16f, 0.36f, 0.5f), 180f, 180f);
                        g.FillEllipse(f, R(r, 0.45f, 0.6f, 0.1f, 0.1f));
                        break;
                    case "schloss":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.22f, 0.46f, 0.56f, 0.4f),
                            r.Width * 0.06f)) g.DrawPath(s, p);
                        g.DrawArc(s, R(r, 0.32f, 0.16f, 0.36f, 0.5f), 180f, 180f);
                        g.FillEllipse(f, R(r, 0.45f, 0.6f, 0.1f, 0.1f));
                        break;
                    case "uhr":
                        g.DrawEllipse(s, R(r, 0.12f, 0.12f, 0.76f, 0.76f));
                        g.DrawLine(s, P(r, 0.5f, 0.28f), P(r, 0.5f, 0.52f));
                        g.DrawLine(s, P(r, 0.5f, 0.52f), P(r, 0.66f, 0.62f));
                        break;
                    case "windows":
                        g.DrawRectangle(s, r.X + r.Width * 0.14f, r.Y + r.Height * 0.14f,
                            r.Width * 0.72f, r.Height * 0.72f);
                        g.DrawLine(s, P(r, 0.14f, 0.5f), P(r, 0.86f, 0.5f));
                        g.DrawLine(s, P(r, 0.5f, 0.14f), P(r, 0.5f, 0.86f));
                        break;
                    case "intune":
                    // "intune" and "sync" share this drawing: two 130-degree arcs on opposite
                    // sides of one circle, each ending in an arrowhead whose direction is mirrored
                    // from the other's.
                    case "sync":
                        g.DrawArc(s, R(r, 0.16f, 0.16f, 0.68f, 0.68f), 200f, 130f);
                        Pfeilspitze(g, s, r, 0.77f, 0.3f, 0.5f, 1f, 0.16f);
                        g.DrawArc(s, R(r, 0.16f, 0.16f, 0.68f, 0.68f), 20f, 130f);
                        Pfeilspitze(g, s, r, 0.23f, 0.7f, -0.5f, -1f, 0.16f);
                        break;
                    case "akku":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.1f, 0.3f, 0.68f, 0.4f),
                            r.Width * 0.06f)) g.DrawPath(s, p);
                        // The small filled tab to the right of the outline is followed by a fill
                        // bar covering part of the inside.
                        g.FillRectangle(f, R(r, 0.8f, 0.42f, 0.08f, 0.16f));
                        g.FillRectangle(f, R(r, 0.18f, 0.38f, 0.3f, 0.24f));
                        break;
                    case "deckel":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.2f, 0.2f, 0.6f, 0.42f),
                            r.Width * 0.05f)) g.DrawPath(s, p);
                        g.DrawLine(s, P(r, 0.08f, 0.74f), P(r, 0.92f, 0.74f));
                        break;
                    case "touch":
                        // Builds one closed outline: up the left side, across the bottom, up the
                        // right side, then in at 0.57 and up to the arc. The arc's box is centred
                        // at (0.5, 0.39) with a sweep of -180, so it turns through the top from
                        // (0.57, 0.39) to (0.43, 0.39), and CloseFigure joins the end at (0.3,
                        // 0.58) back to the start at (0.3, 0.6).
                        using (GraphicsPath p = new GraphicsPath())
                        {
                            p.AddLine(P(r, 0.3f, 0.6f), P(r, 0.3f, 0.84f));
                            p.AddLine(P(r, 0.3f, 0.84f), P(r, 0.76f, 0.84f));
                            p.AddLine(P(r, 0.76f, 0.84f), P(r, 0.76f, 0.58f));
                            p.AddLine(P(r, 0.76f, 0.58f), P(r, 0.57f, 0.58f));
                            p.AddLine(P(r, 0.57f, 0.58f), P(r, 0.57f, 0.39f));
                            p.AddArc(R(r, 0.43f, 0.32f, 0.14f, 0.14f), 0f, -180f);
                            p.AddLine(P(r, 0.43f, 0.39f), P(r, 0.43f, 0.58f));
                            p.AddLine(P(r, 0.43f, 0.58f), P(r, 0.3f, 0.58f));
                            p.CloseFigure();
                            g.DrawPath(s, p);
                        }
                        g.DrawLine(s, P(r, 0.64f, 0.58f), P(r, 0.64f, 0.68f));
                        g.DrawArc(s, R(r, 0.36f, 0.2f, 0.28f, 0.28f), 200f, 140f);
                        g.DrawArc(s, R(r, 0.24f, 0.08f, 0.52f, 0.52f), 205f, 130f);
                        break;
                    case "praesentation":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.1f, 0.16f, 0.8f, 0.5f),
                            r.Width * 0.05f)) g.DrawPath(s, p);
                        g.DrawLine(s, P(r, 0.5f, 0.66f), P(r, 0.5f, 0.84f));
                        g.DrawLine(s, P(r, 0.32f, 0.84f), P(r, 0.68f, 0.84f));
                        g.DrawPolygon(s, new[]
                        {
                            P(r, 0.42f, 0.3f), P(r, 0.62f, 0.41f), P(r, 0.42f, 0.52f)
                        });
                        break;
                    case "kopie":
                        // This case and "mond" hand drawing to Zeichner with the colour and width
                        // rather than this method's pen. The anti-aliasing set above still applies
                        // to them.
                        Zeichner.Kopie(g, r, c, breite);
                        break;
                    case "schild":
                    // "schild" and "mecm" share a six-sided outline with a check-mark polyline
                    // inside.
                    case "mecm":
                        g.DrawPolygon(s, new[]
                        {
                            P(r, 0.5f, 0.1f), P(r, 0.82f, 0.24f), P(r, 0.78f, 0.56f),
                            P(r, 0.5f, 0.9f), P(r, 0.22f, 0.56f), P(r, 0.18f, 0.24f)
                        });
                        g.DrawLines(s, new[] { P(r, 0.36f, 0.5f), P(r, 0.46f, 0.6f),
                            P(r, 0.64f, 0.38f) });
                        break;
                    case "gpupdate":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.1f, 0.16f, 0.8f, 0.5f),
                            r.Width * 0.05f)) g.DrawPath(s, p);
                        g.DrawLine(s, P(r, 0.5f, 0.66f), P(r, 0.5f, 0.84f));
                        g.DrawLine(s, P(r, 0.32f, 0.84f), P(r, 0.68f, 0.84f));
                        g.DrawLine(s, P(r, 0.28f, 0.32f), P(r, 0.72f, 0.32f));
                        g.DrawLine(s, P(r, 0.28f, 0.44f), P(r, 0.58f, 0.44f));
                        break;
                    case "haus":
                        g.DrawLines(s, new[]
                        {
                            P(r, 0.12f, 0.5f), P(r, 0.5f, 0.16f), P(r, 0.88f, 0.5f)
                        });
                        g.DrawLines(s, new[]
                        {
                            P(r, 0.24f, 0.44f), P(r, 0.24f, 0.86f),
                            P(r, 0.76f, 0.86f), P(r, 0.76f, 0.44f)
                        });
                        g.DrawLines(s, new[]
                        {
                            P(r, 0.42f, 0.86f), P(r, 0.42f, 0.62f),
                            P(r, 0.58f, 0.62f), P(r, 0.58f, 0.86f)
                        });
                        break;
                    case "telefon":
                        g.DrawLines(s, new[]
                        {
                            P(r, 0.3f, 0.14f), P(r, 0.42f, 0.18f), P(r, 0.48f, 0.36f),
                            P(r, 0.38f, 0.46f), P(r, 0.54f, 0.62f), P(r, 0.64f, 0.52f),
                            P(r, 0.82f, 0.58f), P(r, 0.86f, 0.7f), P(r, 0.76f, 0.84f)
                        });
                        g.DrawArc(s, R(r, 0.08f, 0.06f, 0.9f, 0.9f), 120f, 95f);
                        break;
                    case "email":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.1f, 0.24f, 0.8f, 0.52f),
                            r.Width * 0.05f)) g.DrawPath(s, p);
                        g.DrawLines(s, new[]
                        {
                            P(r, 0.12f, 0.28f), P(r, 0.5f, 0.56f), P(r, 0.88f, 0.28f)
                        });
                        break;
                    case "ticket":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.12f, 0.2f, 0.76f, 0.62f),
                            r.Width * 0.05f)) g.DrawPath(s, p);
                        g.DrawLine(s, P(r, 0.12f, 0.38f), P(r, 0.88f, 0.38f));
                        g.DrawLine(s, P(r, 0.32f, 0.1f), P(r, 0.32f, 0.26f));
                        g.DrawLine(s, P(r, 0.68f, 0.1f), P(r, 0.68f, 0.26f));
                        break;
                    case "warnung":
                        g.DrawPolygon(s, new[]
                        {
                            P(r, 0.5f, 0.12f), P(r, 0.9f, 0.84f), P(r, 0.1f, 0.84f)
                        });
                        g.DrawLine(s, P(r, 0.5f, 0.38f), P(r, 0.5f, 0.6f));
                        // A line of length 0.01 which, with the round caps, shows as a dot under
                        // the vertical bar.
                        g.DrawLine(s, P(r, 0.5f, 0.72f), P(r, 0.5f, 0.73f));
                        break;
                    case "mond":
                        Zeichner.Mond(g, r, c, breite);
                        break;
                    case "ruhezustand":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.16f, 0.46f, 0.68f, 0.4f),
                            r.Width * 0.05f)) g.DrawPath(s, p);
                        g.DrawLine(s, P(r, 0.5f, 0.1f), P(r, 0.5f, 0.42f));
                        // The arrowhead tip sits at the lower end of the vertical line, pointing
                        // straight down (direction 0, 1).
                        Pfeilspitze(g, s, r, 0.5f, 0.42f, 0f, 1f, 0.14f);
                        g.DrawLine(s, P(r, 0.3f, 0.66f), P(r, 0.5f, 0.66f));
                        break;
                    case "oeffnen":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.12f, 0.18f, 0.76f, 0.64f),
                            r.Width * 0.1f)) g.DrawPath(s, p);
                        g.DrawLine(s, P(r, 0.12f, 0.36f), P(r, 0.88f, 0.36f));
                        break;
                    case "aktualisieren":
                        // A 300-degree arc starting at 30 leaves a 60-degree gap from 330 to 30 on
                        // the upper right. The two lines then form a right-angled corner next to
                        // that gap.
                        g.DrawArc(s, R(r, 0.17f, 0.17f, 0.66f, 0.66f), 30f, 300f);
                        g.DrawLine(s, P(r, 0.78f, 0.18f), P(r, 0.78f, 0.42f));
                        g.DrawLine(s, P(r, 0.78f, 0.42f), P(r, 0.55f, 0.42f));
                        break;
                    case "diagnose":
                        g.DrawEllipse(s, R(r, 0.14f, 0.14f, 0.5f, 0.5f));
                        g.DrawLine(s, P(r, 0.58f, 0.58f), P(r, 0.86f, 0.86f));
                        break;
                    case "protokoll":
                        using (GraphicsPath p = Thema.Rund(R(r, 0.22f, 0.1f, 0.56f, 0.8f),
                            r.Width * 0.08f)) g.DrawPath(s, p);
                        g.DrawLine(s, P(r, 0.34f, 0.36f), P(r, 0.66f, 0.36f));
                        g.DrawLine(s, P(r, 0.34f, 0.52f), P(r, 0.66f, 0.52f));
                        g.DrawLine(s, P(r, 0.34f, 0.68f), P(r, 0.56f, 0.68f));
                        break;
                    case "konfig":
                        g.DrawEllipse(s, R(r, 0.36f, 0.36f, 0.28f, 0.28f));
                        // Eight spokes at 45-degree steps, from radius 0.3 to 0.44 around the
                        // centre. Example: i = 2 gives w = π/2, cos 0 and sin 1, so a spoke from
                        // (0.5, 0.8) to (0.5, 0.94).
                        for (int i = 0; i < 8; i++)
                        {
                            double w = i * System.Math.PI / 4;
                            float a = (float)System.Math.Cos(w);
                            float b = (float)System.Math.Sin(w);
                            g.DrawLine(s, P(r, 0.5f + 0.3f * a, 0.5f + 0.3f * b),
                                P(r, 0.5f + 0.44f * a, 0.5f + 0.44f * b));
                        }
                        g.DrawEllipse(s, R(r, 0.2f, 0.2f, 0.6f, 0.6f));
                        break;
                    case "datei":
                        // A single polyline draws the page outline, comes back to its first point,
                        // then traces the inner fold down to (0.6, 0.26) and across to (0.74,
                        // 0.26).
                        g.DrawLines(s, new[]
                        {
                            P(r, 0.6f, 0.12f), P(r, 0.28f, 0.12f), P(r, 0.28f, 0.88f),
                            P(r, 0.74f, 0.88f), P(r, 0.74f, 0.26f), P(r, 0.6f, 0.12f),
                            P(r, 0.6f, 0.26f), P(r, 0.74f, 0.26f)
                        });
                        g.DrawLine(s, P(r, 0.38f, 0.5f), P(r, 0.64f, 0.5f));
                        g.DrawLine(s, P(r, 0.38f, 0.66f), P(r, 0.64f, 0.66f));
                        break;
                    case "stapel":
                        // Three rows at y = 0.2, 0.5 and 0.8. Each line is drawn at y + 0.08, the
                        // vertical middle of its 0.16-high box, and the last box reaches 0.96.
                        for (int i = 0; i < 3; i++)
                        {
                            float y = 0.2f + i * 0.3f;
                            RectangleF k = R(r, 0.14f, y, 0.16f, 0.16f);
                            g.DrawRectangle(s, k.X, k.Y, k.Width, k.Height);
                            g.DrawLine(s, P(r, 0.44f, y + 0.08f), P(r, 0.86f, y + 0.08f));
                        }
                        break;
                    case "info":
                        g.DrawEllipse(s, R(r, 0.12f, 0.12f, 0.76f, 0.76f));
                        g.DrawLine(s, P(r, 0.5f, 0.45f), P(r, 0.5f, 0.7f));
                        g.DrawLine(s, P(r, 0.5f, 0.3f), P(r, 0.5f, 0.31f));
                        break;
                    case "beenden":
                        // A start of -60 with a sweep of 300 ends at 240, leaving a 60-degree gap
                        // centred on the top (270). The vertical line from 0.1 down to the centre
                        // runs through that gap.
                        g.DrawArc(s, R(r, 0.17f, 0.2f, 0.66f, 0.66f), -60f, 300f);
                        g.DrawLine(s, P(r, 0.5f, 0.1f), P(r, 0.5f, 0.5f));
                        break;
                    case "dienst":
                        g.DrawEllipse(s, R(r, 0.12f, 0.12f, 0.76f, 0.76f));
                        g.DrawLines(s, new[]
                        {
                            P(r, 0.3f, 0.52f), P(r, 0.44f, 0.66f), P(r, 0.7f, 0.36f)
                        });
                        break;
                    default:
                        break;
                }
            }
            // Restores the mode saved on entry. Pen and brush are already disposed at this point.
            g.SmoothingMode = alt;
        }

        /// <summary>
        /// Returns a new px by px bitmap with a transparent background and the named pictogram
        /// filling it. The caller owns the bitmap and must dispose it. px must be positive for the
        /// Bitmap constructor to succeed, and an unknown or empty name gives a fully transparent
        /// image.
        /// </summary>
        public static Bitmap Bild(string name, System.Drawing.Color c, int px)
        {
            // A 32-bit ARGB format is needed so the cleared background stays transparent.
            Bitmap b = new Bitmap(px, px, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(System.Drawing.Color.Transparent);
                // The stroke width scales with size but never drops below 1.3. Example: px = 16
                // gives 16 / 11 ≈ 1.45, px = 11 gives 1.0 and so 1.3, and px = 32 gives about
                // 2.91.
                Male(g, name, new RectangleF(0, 0, px, px), c,
                    System.Math.Max(1.3f, px / 11f));
            }
            return b;
        }
    }
}
