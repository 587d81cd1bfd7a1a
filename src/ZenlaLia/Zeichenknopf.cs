using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Taste mit einem Zeichen der Systemschrift oder, wo diese fehlt, einem Piktogramm. Eine
	// gesperrte Taste bleibt anwählbar, meldet einen Klick aber als Abgewiesen statt als Click.
	public class Zeichenknopf:Control
	{
		char glyphe=Nativ.GLYPH.BLANK;
		string bild="",tipp="";
		bool gesperrt,ueber,gedrueckt,leer;

		// Klick, Leertaste oder Eingabe auf die gesperrte Taste.
		public event EventHandler Abgewiesen;

		public Zeichenknopf()
		{
			SetStyle(ControlStyles.UserPaint|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer
				|ControlStyles.ResizeRedraw|ControlStyles.Selectable,true);
			TabStop=true;
			AccessibleRole=AccessibleRole.PushButton;
		}

		public char Glyphe{get{return glyphe;}set{glyphe=value;Invalidate();}}
		// Name eines Piktogramms für Systeme ohne Symbolschrift.
		public string Bild{get{return bild;}set{bild=value??"";Invalidate();}}
		public bool Gesperrt{get{return gesperrt;}set{gesperrt=value;Invalidate();}}

		// Tipp und, da die Taste keinen Text trägt, ihr Name für Hilfsprogramme.
		public string Tipp
		{
			get{return tipp;}
			set{tipp=value??"";AccessibleName=tipp;Zeile.Tipp(this,tipp);}
		}

		public string Erklaerung
		{
			get{return AccessibleDescription??"";}
			set{AccessibleDescription=value;}
		}

		protected override void OnClick(EventArgs e)
		{
			if(gesperrt){if(Abgewiesen!=null)Abgewiesen(this,e);return;}
			base.OnClick(e);
		}

		protected override bool IsInputKey(Keys k)
		{
			return k==Keys.Space||k==Keys.Enter||base.IsInputKey(k);
		}

		// Eingabe löst beim Drücken aus, die Leertaste wie bei Schaltflächen erst beim Loslassen,
		// und nur, wenn sie hier gedrückt wurde: sonst schlösse das Loslassen gleich den Knopf
		// eines Fensters, das der Druck geöffnet hat. Auch für Verweis.
		internal static bool Klickt(KeyEventArgs e,bool runter,ref bool leer)
		{
			if(runter&&e.KeyCode==Keys.Space){leer=true;e.Handled=true;return false;}
			if(runter&&e.KeyCode==Keys.Enter){e.Handled=true;return true;}
			if(runter||e.KeyCode!=Keys.Space||!leer)return false;
			leer=false;
			e.Handled=true;
			return true;
		}

		protected override void OnKeyDown(KeyEventArgs e){base.OnKeyDown(e);if(Zeichenknopf.Klickt(e,true,ref leer))OnClick(EventArgs.Empty);}
		protected override void OnKeyUp(KeyEventArgs e){base.OnKeyUp(e);if(Zeichenknopf.Klickt(e,false,ref leer))OnClick(EventArgs.Empty);}

		protected override void OnMouseEnter(EventArgs e){base.OnMouseEnter(e);ueber=true;Invalidate();}
		protected override void OnMouseLeave(EventArgs e){base.OnMouseLeave(e);ueber=false;gedrueckt=false;Invalidate();}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if(e.Button==MouseButtons.Left){gedrueckt=true;Invalidate();}
		}
		protected override void OnMouseUp(MouseEventArgs e){base.OnMouseUp(e);gedrueckt=false;Invalidate();}
		protected override void OnGotFocus(EventArgs e){base.OnGotFocus(e);Invalidate();}
		protected override void OnLostFocus(EventArgs e){base.OnLostFocus(e);leer=false;Invalidate();}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g=e.Graphics;
			Color n=Thema.Grundiere(g,this);
			RectangleF fl=new RectangleF(0.5f,0.5f,Width-1,Height-1);
			bool an=Enabled&&!gesperrt;
			// Gedrückt kräftiger hinterlegt als unter dem Zeiger.
			if(an&&(ueber||gedrueckt))
				Thema.Fuelle(g,fl,Thema.F(4),gedrueckt?Thema.Trenner:Thema.FeldHover);
			if(Focused&&ShowFocusCues)
				Sperre.Fokus(g,new RectangleF(fl.X+1,fl.Y+1,fl.Width-2,fl.Height-2),Thema.F(4));
			Color c=an?Thema.Text:Sperre.Schrift(Thema.Text,n);
			if(glyphe!=Nativ.GLYPH.BLANK&&Systemzeichen.Da)
			{
				g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.None;
				Systemzeichen.Male(g,glyphe,ClientRectangle,c,Thema.S(16));
			}
			else
			{
				float w=Thema.F(18);
				Piktogramm.Male(g,bild,new RectangleF((Width-w)/2f,(Height-w)/2f,w,w),c,Math.Max(1.2f,Thema.F(1.4f)));
			}
		}
	}
}
