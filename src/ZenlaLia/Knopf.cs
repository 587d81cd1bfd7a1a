using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Schaltfläche in vier Arten: "haupt" in Akzentfarbe gefüllt, "normal" im Feldton mit Rand,
	// "dezent" ohne Fläche und Rand bis unter den Zeiger, "akzentrand" mit Rand in Akzentfarbe.
	// Bild ist ein Piktogramm links vom Text, ohne Text mittig.
	public class Knopf:Button
	{
		string art="normal",bild="";
		bool ueber,gedrueckt,leer;

		public Knopf()
		{
			SetStyle(ControlStyles.UserPaint|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer
				|ControlStyles.ResizeRedraw|ControlStyles.SupportsTransparentBackColor,true);
			UseMnemonic=false;
		}

		public string Art{get{return art;}set{art=value??"normal";Invalidate();}}
		public string Bild{get{return bild;}set{bild=value??"";Invalidate();}}

		protected override void OnMouseEnter(EventArgs e){base.OnMouseEnter(e);ueber=true;Invalidate();}
		protected override void OnMouseLeave(EventArgs e){base.OnMouseLeave(e);ueber=false;gedrueckt=false;Invalidate();}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if(e.Button==MouseButtons.Left){gedrueckt=true;Invalidate();}
		}
		protected override void OnMouseUp(MouseEventArgs e){base.OnMouseUp(e);gedrueckt=false;Invalidate();}

		// Die Leertaste klickt beim Loslassen nur, wenn sie hier auch gedrückt wurde; Mono klickt
		// sonst auch, wenn der Druck einem anderen Baustein galt, der dieses Fenster geöffnet hat.
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if(e.KeyCode==Keys.Space)leer=true;
			base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			if(e.KeyCode==Keys.Space&&!leer){e.Handled=true;return;}
			if(e.KeyCode==Keys.Space)leer=false;
			base.OnKeyUp(e);
		}

		protected override void OnLostFocus(EventArgs e){base.OnLostFocus(e);leer=false;}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g=e.Graphics;
			Color n=Thema.Grundiere(g,this);
			RectangleF fl=new RectangleF(0.5f,0.5f,Width-1,Height-1);
			float rd=Thema.F(4);
			bool an=Enabled,hell=an&&(ueber||gedrueckt);
			// Fläche, Rand und Schrift je Art; Color.Empty heißt: keine Fläche bzw. kein Rand.
			Color f,r,s;
			switch(art)
			{
				case "haupt":
					f=Thema.Akzent;r=Color.Empty;s=Thema.AufAkzent;
					break;
				case "dezent":
					f=gedrueckt&&an?Thema.Trenner:hell?Thema.FeldHover:Color.Empty;r=Color.Empty;
					s=hell?Thema.Text:Thema.Text2;
					break;
				case "akzentrand":
					f=gedrueckt&&an?Thema.Trenner:hell?Thema.FeldHover:Thema.Feld;r=Thema.Akzent;s=Thema.Akzent;
					break;
				default:
					f=gedrueckt&&an?Thema.Trenner:hell?Thema.FeldHover:Thema.Feld;
					r=hell?Thema.FeldRandStark:Thema.FeldRand;s=Thema.Text;
					break;
			}
			Color unter=f.IsEmpty?n:f;
			if(!an)
			{
				if(!f.IsEmpty)f=Sperre.Flaeche(f,n);
				if(!r.IsEmpty)r=Sperre.Flaeche(r,n);
				unter=f.IsEmpty?n:f;
				s=Sperre.Schrift(s,unter);
			}
			if(!f.IsEmpty)Thema.Fuelle(g,fl,rd,f);
			// Die Hauptfläche hellt unter dem Zeiger in Richtung ihrer Schrift auf.
			if(art=="haupt"&&hell)Thema.Fuelle(g,fl,rd,Color.FromArgb(gedrueckt?56:28,Thema.AufAkzent));
			if(!r.IsEmpty)Thema.Umriss(g,fl,rd,r,1);
			if(Focused&&ShowFocusCues)Sperre.Fokus(g,new RectangleF(fl.X+1,fl.Y+1,fl.Width-2,fl.Height-2),rd);

			string t=Text??"";
			int bw=bild.Length>0?Thema.S(16):0;
			int tw=t.Length>0?Thema.Breite(t,Font):0;
			int ab=bw>0&&tw>0?Thema.S(6):0;
			int rand=Thema.S(8);
			// Bild und Text als Gruppe mittig; was nicht passt, kürzt der Text.
			int x=Math.Max(rand,(Width-bw-ab-tw)/2);
			if(bw>0)
			{
				RectangleF br=new RectangleF(x,(Height-bw)/2f,bw,bw);
				if(bild=="frage")
				{
					// Kein Piktogramm für die Frage: das Fragezeichen selbst.
					g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.None;
					using(Font fz=Thema.Schriftart(15,true,false))
						Thema.Schreibe(g,"?",fz,Rectangle.Round(br),s,false,true);
				}
				else Piktogramm.Male(g,bild,br,s,Math.Max(1.2f,Thema.F(1.4f)));
				x+=bw+ab;
			}
			if(tw==0)return;
			g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.None;
			if(bw==0)Thema.Schreibe(g,t,Font,new Rectangle(rand,0,Math.Max(1,Width-2*rand),Height),s,false,true);
			else Thema.Schreibe(g,t,Font,new Rectangle(x,0,Math.Max(1,Width-rand-x),Height),s,false,false);
		}
	}
}
