using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Karte mit gerundetem Rand und Titel; Art 1 ist der Fuß des Fensters (flach, auf Wunsch
	// mit Trennlinie oben).
	public class Karte:Panel
	{
		string titel="";
		float titelzeile=8f;
		int art;
		bool linie,betont;
		readonly Font schrift=Thema.Schriftart(14f,true,false);

		public Karte()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer|ControlStyles.AllPaintingInWmPaint|ControlStyles.UserPaint
				|ControlStyles.ResizeRedraw,true);
			AccessibleRole=AccessibleRole.Grouping;
		}

		public string Titel{get{return titel;}set{titel=value??"";AccessibleName=titel;Invalidate();}}
		// Oberkante der 24 hohen Titelzeile (ungeskaliert).
		public float Titelzeile{get{return titelzeile;}set{titelzeile=value;Invalidate();}}
		public int Art{get{return art;}set{art=value;Invalidate();}}
		// Trennlinie an der Oberkante (Fuß über rollendem Inhalt).
		public bool Linie{get{return linie;}set{if(linie!=value){linie=value;Invalidate();}}}
		// Hervorgehoben: Rand in der Linienfarbe.
		public bool Betont{get{return betont;}set{if(betont!=value){betont=value;Invalidate();}}}

		// Die Fläche folgt immer dem aktuellen Design; Kinder lesen sie als Untergrund.
		public override Color BackColor{get{return art==1?Thema.Flaeche:Thema.Karte;}set{}}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Graphics g=e.Graphics;
			if(art==1)
			{
				g.Clear(Thema.Flaeche);
				if(linie)using(Pen s=new Pen(Thema.Trenner))g.DrawLine(s,0,0,Width,0);
				return;
			}
			g.Clear(Thema.Grund(this));
			Thema.Glatt(g);
			RectangleF r=new RectangleF(0.5f,0.5f,Width-1,Height-1);
			Thema.Fuelle(g,r,Thema.F(8),Thema.Karte);
			if(betont)
			{
				float w=Thema.F(1.5f);
				Thema.Umriss(g,new RectangleF(w/2,w/2,Width-w,Height-w),Thema.F(8),Thema.Linie,w);
			}
			else Thema.Umriss(g,r,Thema.F(8),Thema.Trenner,1f);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if(art==1||titel.Length==0)return;
			Thema.Schreibe(e.Graphics,titel,schrift,new Rectangle(Thema.S(16),Thema.S(titelzeile),
				Math.Max(0,Width-Thema.S(32)),Thema.S(24)),Thema.Text,false,false);
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)schrift.Dispose();
			base.Dispose(disposing);
		}
	}
}
