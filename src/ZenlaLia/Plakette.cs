using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Kleines Schild mit Text in einer Zustandsfarbe (Art wie bei Hinweis).
	public class Plakette:Control
	{
		int art;
		string tipp="";

		public Plakette()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer|ControlStyles.AllPaintingInWmPaint|ControlStyles.UserPaint
				|ControlStyles.ResizeRedraw,true);
			SetStyle(ControlStyles.Selectable,false);
			TabStop=false;
			AccessibleRole=AccessibleRole.StaticText;
		}

		public int Art{get{return art;}set{art=value;Invalidate();}}

		// Erklärung als Tooltip und für die Hilfsmittel.
		public string Tipp
		{
			get{return tipp;}
			set{tipp=value??"";AccessibleDescription=tipp;if(Zeile.Helfer!=null)Zeile.Helfer.SetToolTip(this,tipp);}
		}

		// Breite, die der Text mit Innenrand braucht.
		public int Breite(){return Thema.Breite(Text,Font)+Thema.S(20);}

		protected override void OnTextChanged(EventArgs e){base.OnTextChanged(e);Invalidate();}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g=e.Graphics;
			g.Clear(Thema.Grund(this));
			Thema.Glatt(g);
			RectangleF r=new RectangleF(0.5f,0.5f,Width-1,Height-1);
			Thema.Fuelle(g,r,r.Height/2,Hinweis.Ton(art));
			Thema.Umriss(g,r,r.Height/2,Hinweis.Farbe(art),1f);
			Thema.Schreibe(g,Text,Font,ClientRectangle,Hinweis.Farbe(art),false,true);
		}
	}
}
