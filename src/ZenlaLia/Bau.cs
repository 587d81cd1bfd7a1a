/*
 * Creates the toolkit's labels, text fields, buttons and links with a preset font, a transparent
 * background and a role that picks the text colour, and places controls from unscaled coordinates
 * that Thema.S converts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Fabrik für die Bausteine des Baukastens.
	public static class Bau
	{
		public static Zeile NeuText(string text,string rolle,double px,bool fett,bool fest=false,bool rechts=false)
		{
			Zeile z=new Zeile();
			// Mnemonics are off, so an ampersand in the text is drawn as itself instead of
			// underlining the next letter.
			z.UseMnemonic=false;
			z.Text=text;
			z.Font=Thema.Schriftart((float)px,fett,fest);
			z.BackColor=Color.Transparent;
			z.TextAlign=rechts?ContentAlignment.MiddleRight:ContentAlignment.MiddleLeft;
			Rolle(z,rolle);
			return z;
		}

		public static Textfeld NeuFeld(bool wert,bool fest)
		{
			Textfeld f=new Textfeld();
			f.Wert=wert;
			f.Font=Thema.Schriftart(fest?14f:13.5f,false,fest);
			return f;
		}

		public static Knopf NeuKnopf(string text,string art,string bild)
		{
			Knopf k=new Knopf();
			k.Text=text;
			k.Art=art;
			k.Bild=bild;
			return k;
		}

		public static Verweis NeuVerweis(string text,string rolle,double px,bool fett=false)
		{
			Verweis v=new Verweis();
			v.UseMnemonic=false;
			v.Text=text;
			v.Font=Thema.Schriftart((float)px,fett,false);
			v.BackColor=Color.Transparent;
			Rolle(v,rolle);
			return v;
		}

		public static void Platz(Control c,double x,double y,double b,double h)
		{
			// Each of the four values is scaled on its own, so the right edge is S(x)+S(b), not
			// S(x+b).
			c.Bounds=new Rectangle(Thema.S((float)x),Thema.S((float)y),Thema.S((float)b),Thema.S((float)h));
		}

		// Rolle merkt sich in Tag und bestimmt die Schriftfarbe.
		public static void Rolle(Control c,string rolle)
		{
			c.Tag=rolle;
			// A role that is not listed, including null, gets the normal text colour, while Tag
			// still keeps the role.
			switch(rolle)
			{
				case "schwach":c.ForeColor=Thema.Text2;break;
				case "leise":c.ForeColor=Thema.Text3;break;
				case "warn":c.ForeColor=Thema.Warn;break;
				case "akzent":c.ForeColor=Thema.Akzent;break;
				default:c.ForeColor=Thema.Text;break;
			}
		}
	}
}
