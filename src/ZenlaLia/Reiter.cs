/*
 * Draws a horizontal tab strip whose entries are any objects shown through Convert.ToString.
 * Felder lays the tabs out left to right from the current Items and the scaled font, and hit
 * testing, painting and the accessible tab bounds all recompute from it on every call. Two indices
 * hold the state: index for the selected tab and ueber for the hovered one, with -1 meaning none.
 * Mouse clicks, arrow keys and the accessible default action all go through the SelectedIndex
 * setter, which repaints, updates accessibility and raises SelectedIndexChanged.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ZenlaLia
{
	// Reiterleiste: jeder Eintrag ein Feld, der aktive mit einem Akzentstrich an der
	// Unterkante, der Eintrag unter dem Zeiger hinterlegt. Pfeil links/rechts wählt den Reiter.
	public class Reiter : Control
	{
		public ArrayList Items=new ArrayList();
		public float Schriftgrad=14;

		int index=-1,ueber=-1;

		public Reiter()
		{
			SetStyle(ControlStyles.UserPaint|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer|
				ControlStyles.ResizeRedraw|ControlStyles.Selectable,true);
			TabStop=true;
			AccessibleRole=AccessibleRole.PageTabList;
		}

		private EventHandler indexGeaendert;
		public event EventHandler SelectedIndexChanged
		{
			add
			{
				// Lock-free add: combine with the delegate last read, swap it in only if the field
				// still holds that one, and retry if another thread changed it in between.
				EventHandler gelesen=indexGeaendert;
				EventHandler alt;
				do
				{
					alt=gelesen;
					EventHandler neu=(EventHandler)Delegate.Combine(alt,value);
					gelesen=System.Threading.Interlocked.CompareExchange(ref indexGeaendert,neu,alt);
				}
				while(gelesen!=alt);
			}
			remove
			{
				EventHandler gelesen=indexGeaendert;
				EventHandler alt;
				do
				{
					alt=gelesen;
					EventHandler neu=(EventHandler)Delegate.Remove(alt,value);
					gelesen=System.Threading.Interlocked.CompareExchange(ref indexGeaendert,neu,alt);
				}
				while(gelesen!=alt);
			}
		}

		public int SelectedIndex
		{
			get{return index;}
			set
			{
				// Out-of-range values fall back to -1; with three items, 5 becomes -1, and if
				// nothing was selected the setter returns without raising the event.
				int neu=value<0||value>=Items.Count?-1:value;
				if(neu==index)
					return;
				index=neu;
				Invalidate();
				AccessibleName=index>=0?Convert.ToString(Items[index]):"";
				// Accessibility notifications need a window handle, so before creation only the
				// name is stored.
				if(IsHandleCreated)
				{
					AccessibilityNotifyClients(AccessibleEvents.NameChange,-1);
					AccessibilityNotifyClients(AccessibleEvents.Selection,index);
				}
				if(indexGeaendert!=null)
				{
					indexGeaendert(this,EventArgs.Empty);
				}
			}
		}

		protected override AccessibleObject CreateAccessibilityInstance()
		{
			return new Zugang(this);
		}

		class Zugang:ControlAccessibleObject
		{
			readonly Reiter r;
			public Zugang(Reiter r):base(r){this.r=r;}
			public override AccessibleRole Role{get{return AccessibleRole.PageTabList;}}
			public override int GetChildCount(){return r.Items.Count;}
			public override AccessibleObject GetChild(int i)
			{
				// A new Blatt is built per request; indices outside Items yield null.
				return i<0||i>=r.Items.Count?null:new Blatt(r,i);
			}
		}

		class Blatt:AccessibleObject
		{
			readonly Reiter r;
			readonly int i;
			public Blatt(Reiter r,int i){this.r=r;this.i=i;}

			public override string Name{get{return Convert.ToString(r.Items[i]);}set{}}
			public override AccessibleRole Role{get{return AccessibleRole.PageTab;}}
			public override AccessibleStates State
			{
				get{return AccessibleStates.Selectable|(r.index==i?AccessibleStates.Selected:AccessibleStates.None);}
			}
			public override Rectangle Bounds
			{
				get
				{
					Rectangle[] f=r.Felder();
					// Items may have shrunk since this object was created, so an index past the
					// layout gives an empty rectangle.
					return i<f.Length&&r.IsHandleCreated?r.RectangleToScreen(f[i]):Rectangle.Empty;
				}
			}
			public override AccessibleObject Parent{get{return r.AccessibilityObject;}}
			public override string DefaultAction{get{return "Select";}}
			public override void DoDefaultAction(){r.SelectedIndex=i;}
		}

		private Font Schrift{get{return Thema.Schriftart(Schriftgrad,false,false);}}

		Rectangle[] Felder()
		{
			Rectangle[] f=new Rectangle[Items.Count];
			int x=0,h=Height;
			for(int i=0;i<f.Length;i++)
			{
				// Width is the text width plus 16 scaled pixels on each side, with a 4-pixel gap;
				// at scale 1 a 40-pixel label gives width 72, and the next tab starts at x 76.
				int b=Thema.Breite(Convert.ToString(Items[i]),Schrift)+2*Thema.S(16);
				f[i]=new Rectangle(x,0,b,h);
				x+=b+Thema.S(4);
			}
			return f;
		}

		/// <summary>
		/// Points in the gaps or past the last tab give -1.
		/// </summary>
		int Treffer(Point p)
		{
			Rectangle[] f=Felder();
			for(int i=0;i<f.Length;i++)
				if(f[i].Contains(p))
					return i;
			return -1;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			int u=Treffer(e.Location);
			if(u!=ueber)
			{
				ueber=u;
				Cursor=u>=0?Cursors.Hand:Cursors.Default;
				Invalidate();
			}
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
			if(e.Button!=MouseButtons.Left)
				return;
			// Focus is taken first, so the focus cue can show on the newly selected tab.
			Focus();
			int i=Treffer(e.Location);
			if(i>=0)
				SelectedIndex=i;
		}

		protected override bool IsInputKey(Keys k)
		{
			// Without this, Left and Right would go to dialog navigation and never reach
			// OnKeyDown.
			return k==Keys.Left||k==Keys.Right||base.IsInputKey(k);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// There is no wrap-around; with nothing selected, Left does nothing and Right selects
			// the first tab.
			if(e.KeyCode==Keys.Left&&index>0)SelectedIndex=index-1;
			else if(e.KeyCode==Keys.Right&&index<Items.Count-1)SelectedIndex=index+1;
		}

		protected override void OnGotFocus(EventArgs e){base.OnGotFocus(e);Invalidate();}
		protected override void OnLostFocus(EventArgs e){base.OnLostFocus(e);Invalidate();}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g=e.Graphics;
			int b=Width,h=Height;
			using(SolidBrush tapete=new SolidBrush(Thema.Grund(this)))
				g.FillRectangle(tapete,0,0,b,h);

			Rectangle[] f=Felder();
			g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			// The stroke is at least 2 px thick even at small scale. halbeLaenge is half the length
			// of the centred line.
			float dick=Math.Max(2f,Thema.F(3f));
			float halbeLaenge=Thema.F(6.5f);
			for(int i=0;i<f.Length;i++)
			{
				bool akt=i==index;
				RectangleF feld=new RectangleF(
					f[i].X+0.5f,f[i].Y+Thema.F(4f)+0.5f,f[i].Width-1,f[i].Height-Thema.F(10f)-1);
				if(i==ueber&&!akt)
					Thema.Fuelle(g,feld,Thema.F(4),Thema.FeldHover);

				// Akzentlinie unter dem aktiven Reiter.
				if(akt)
				{
					float mx=f[i].X+f[i].Width/2f;
					// Centre of the stroke, so its lower edge sits 2 scaled pixels above the
					// bottom; with height 40 and thickness 3, y is 36.5.
					float y=h-dick/2-Thema.F(2);
					using(Pen stift=new Pen(Thema.Akzent,dick))
					{
						stift.StartCap=System.Drawing.Drawing2D.LineCap.Round;
						stift.EndCap=System.Drawing.Drawing2D.LineCap.Round;
						g.DrawLine(stift,mx-halbeLaenge,y,mx+halbeLaenge,y);
					}
				}

				if(akt&&Focused&&ShowFocusCues)
					Sperre.Fokus(g,feld,Thema.F(4));
			}
			g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.None;

			// Text goes in a second pass without antialiasing, over the fills, in a box 6 scaled
			// pixels shorter so it clears the accent line.
			for(int i=0;i<f.Length;i++)
			{
				bool akt=i==index;
				Rectangle r=new Rectangle(f[i].X,f[i].Y,f[i].Width,f[i].Height-Thema.S(6));
				Thema.Schreibe(g,Convert.ToString(Items[i]),Schrift,r,
					akt||i==ueber?Thema.Text:Thema.Text2,false,true);
			}
		}
	}
}
