using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Segmentwahl: die Einträge gleich breit nebeneinander in einem gerundeten Feld, der gewählte
	// in Akzentfarbe. Klick oder Pfeiltasten wählen; Ableitungen ersetzen Zeichnen und Eingabe.
	public class Segmente:Control
	{
		public ArrayList Items=new ArrayList();
		string tipp="";
		// -1: keine Wahl bzw. kein Eintrag unter dem Zeiger
		int index=-1,ueber=-1;

		public event EventHandler SelectedIndexChanged;

		public Segmente()
		{
			SetStyle(ControlStyles.UserPaint|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer
				|ControlStyles.ResizeRedraw|ControlStyles.Selectable,true);
			TabStop=true;
		}

		// Ein Index außerhalb der Einträge wird -1; nur eine Änderung löst das Ereignis aus.
		public int SelectedIndex
		{
			get{return index;}
			set
			{
				int neu=value<0||value>=Items.Count?-1:value;
				if(neu==index)return;
				index=neu;
				Invalidate();
				if(SelectedIndexChanged!=null)SelectedIndexChanged(this,EventArgs.Empty);
			}
		}

		public object SelectedItem{get{return index>=0&&index<Items.Count?Items[index]:null;}}

		public string Tipp
		{
			get{return tipp;}
			set{tipp=value??"";Zeile.Tipp(this,tipp);}
		}

		// Feld des Eintrags i: gleiche Teile der Breite.
		Rectangle Feld(int i)
		{
			int n=Math.Max(1,Items.Count);
			int x0=Width*i/n,x1=Width*(i+1)/n;
			return new Rectangle(x0,0,x1-x0,Height);
		}

		int Treffer(Point p)
		{
			for(int i=0;i<Items.Count;i++)
				if(Feld(i).Contains(p))return i;
			return -1;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			int u=Treffer(e.Location);
			if(u!=ueber){ueber=u;Invalidate();}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			ueber=-1;
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if(e.Button!=MouseButtons.Left)return;
			Focus();
			int i=Treffer(e.Location);
			if(i>=0)SelectedIndex=i;
		}

		protected override bool IsInputKey(Keys k)
		{
			switch(k&Keys.KeyCode)
			{
				case Keys.Left:case Keys.Right:case Keys.Up:case Keys.Down:case Keys.Home:case Keys.End:
					return true;
			}
			return base.IsInputKey(k);
		}

		// Pfeile wählen den Nachbarn, Pos1 und Ende den ersten und letzten; kein Umlauf.
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			int i=index,n=Items.Count;
			if((e.KeyCode==Keys.Left||e.KeyCode==Keys.Up)&&i>0)i--;
			else if((e.KeyCode==Keys.Right||e.KeyCode==Keys.Down)&&i<n-1)i++;
			else if(e.KeyCode==Keys.Home)i=0;
			else if(e.KeyCode==Keys.End)i=n-1;
			else return;
			SelectedIndex=i;
			e.Handled=true;
		}

		protected override void OnGotFocus(EventArgs e){base.OnGotFocus(e);Invalidate();}
		protected override void OnLostFocus(EventArgs e){base.OnLostFocus(e);Invalidate();}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g=e.Graphics;
			Color n=Thema.Grundiere(g,this);
			RectangleF r=new RectangleF(0.5f,0.5f,Width-1,Height-1);
			Color f=Enabled?Thema.Feld:Sperre.Flaeche(Thema.Feld,n);
			Thema.Fuelle(g,r,Thema.F(4),f);
			Thema.Umriss(g,r,Thema.F(4),Enabled?Thema.FeldRandStark:Sperre.Flaeche(Thema.FeldRand,n),1);
			float d=Thema.F(3);
			for(int i=0;i<Items.Count;i++)
			{
				Rectangle s=Feld(i);
				RectangleF fl=new RectangleF(s.X+d+0.5f,d+0.5f,s.Width-2*d-1,Height-2*d-1);
				if(i==index)Thema.Fuelle(g,fl,Thema.F(3),Enabled?Thema.Akzent:Sperre.Flaeche(Thema.Akzent,f));
				else if(i==ueber&&Enabled)Thema.Fuelle(g,fl,Thema.F(3),Thema.FeldHover);
				if(i==index&&Focused&&ShowFocusCues)Sperre.Fokus(g,fl,Thema.F(3));
			}
			if(index<0&&Focused&&ShowFocusCues)
				Sperre.Fokus(g,new RectangleF(1.5f,1.5f,Width-3,Height-3),Thema.F(4));
			g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.None;
			for(int i=0;i<Items.Count;i++)
			{
				Color c=i==index?Thema.AufAkzent:Thema.Text;
				if(!Enabled)c=Sperre.Schrift(c,i==index?Sperre.Flaeche(Thema.Akzent,f):f);
				Thema.Schreibe(g,Convert.ToString(Items[i]),Font,Feld(i),c,false,true);
			}
		}
	}
}
