using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Fokusrahmen und die Farben gesperrter Bausteine.
	public static class Sperre
	{
		// Tastaturfokus: gerundeter Rahmen in Schriftfarbe, wie im Menü.
		public static void Fokus(Graphics g,RectangleF r,float radius)
		{
			Thema.Umriss(g,r,radius,Thema.Text,Thema.F(2));
		}

		// Gesperrte Fläche: halb zum Untergrund hin.
		public static Color Flaeche(Color flaeche,Color grund){return Mische(flaeche,grund,0.5f);}

		// Gesperrte Schrift: deutlich blasser, aber noch lesbar.
		public static Color Schrift(Color text,Color grund){return Mische(text,grund,0.45f);}

		static Color Mische(Color a,Color b,float anteil)
		{
			return Color.FromArgb(
				(int)Math.Round(a.R*anteil+b.R*(1-anteil)),
				(int)Math.Round(a.G*anteil+b.G*(1-anteil)),
				(int)Math.Round(a.B*anteil+b.B*(1-anteil)));
		}
	}
}
