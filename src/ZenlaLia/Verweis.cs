using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Textverweis: Hand als Zeiger, unter dem Zeiger unterstrichen, anwählbar; Eingabe oder
	// Leertaste lösen ihn aus. Ein inaktiver Verweis ist schlichter Text ohne Klick.
	public class Verweis:Label
	{
		bool aktiv=true,ueber,leer;
		string tipp="";

		public Verweis()
		{
			AutoSize=false;
			UseMnemonic=false;
			SetStyle(ControlStyles.OptimizedDoubleBuffer|ControlStyles.ResizeRedraw|ControlStyles.Selectable,true);
			TabStop=true;
			Cursor=Cursors.Hand;
			AccessibleRole=AccessibleRole.Link;
		}

		public bool Aktiv
		{
			get{return aktiv;}
			set
			{
				aktiv=value;
				TabStop=value;
				Cursor=value?Cursors.Hand:Cursors.Default;
				AccessibleRole=value?AccessibleRole.Link:AccessibleRole.StaticText;
				Invalidate();
			}
		}

		public string Tipp
		{
			get{return tipp;}
			set{tipp=value??"";Zeile.Tipp(this,tipp);}
		}

		protected override void OnClick(EventArgs e)
		{
			if(aktiv)base.OnClick(e);
		}

		protected override bool IsInputKey(Keys k)
		{
			return k==Keys.Space||k==Keys.Enter||base.IsInputKey(k);
		}

		protected override void OnKeyDown(KeyEventArgs e){base.OnKeyDown(e);if(Zeichenknopf.Klickt(e,true,ref leer))OnClick(EventArgs.Empty);}
		protected override void OnKeyUp(KeyEventArgs e){base.OnKeyUp(e);if(Zeichenknopf.Klickt(e,false,ref leer))OnClick(EventArgs.Empty);}

		protected override void OnMouseEnter(EventArgs e){base.OnMouseEnter(e);ueber=true;Invalidate();}
		protected override void OnMouseLeave(EventArgs e){base.OnMouseLeave(e);ueber=false;Invalidate();}
		protected override void OnGotFocus(EventArgs e){base.OnGotFocus(e);Invalidate();}
		protected override void OnLostFocus(EventArgs e){base.OnLostFocus(e);leer=false;Invalidate();}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g=e.Graphics;
			Color n=Thema.Grund(this);
			// Inaktiv verliert ein Verweis in Akzentfarbe seine Farbe.
			Color c=!aktiv&&Tag as string=="akzent"?Thema.Text2:ForeColor;
			if(!Enabled)c=Sperre.Schrift(c,n);
			if(aktiv&&ueber&&Enabled)
				using(Font u=new Font(Font,Font.Style|FontStyle.Underline))
					Zeile.Schreibe(g,this,u,c);
			else Zeile.Schreibe(g,this,Font,c);
			string t=Text??"";
			if(t.Length==0||!Focused||!ShowFocusCues)return;
			// Fokusrahmen um den Text, nie breiter als der Verweis.
			float b=Math.Min(Width,Thema.Breite(t,Font)+Thema.F(6));
			Thema.Glatt(g);
			Sperre.Fokus(g,new RectangleF(0.5f,1.5f,b-1,Height-3),Thema.F(4));
		}
	}
}
