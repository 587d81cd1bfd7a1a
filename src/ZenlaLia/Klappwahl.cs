/*
 * Draws a closed drop-down selector for the inherited item list and, on click or key, builds a
 * ContextMenuStrip popup listing the items plus an optional action entry. Oeffnen rebuilds the
 * popup on every opening, disposing the previous one and its preview images, and keeps it in
 * menue, which Dispose releases. The offen flag is set when the popup is shown and cleared by its
 * Closed handler; OnPaint and the accessibility object Zugang read it to show the expanded state.
 * Clicking an item entry sets SelectedIndex, while the action entry raises AktionGewaehlt.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace ZenlaLia
{
	public class Klappwahl: Segmente
	{
		private const Char WINKEL='\uE70D';
		private const Int32 TEXT=8;
		private const Char HINZUFUEGEN='\uE710';
		/// <summary>
		/// ueber is set on the first mouse move and cleared on leave, so hover repaints once per
		/// entry; offen is true while the popup is shown.
		/// </summary>
		private Boolean ueber,offen;
		public event EventHandler AktionGewaehlt;
		public String Aktion="";
		public String AktionGesperrt="";
		/// <summary>
		/// Receives an item index and a pixel size and returns a preview image; when set,
		/// Bildspalte reserves a 28-unit image column before the text.
		/// </summary>
		public Func<Int32,Int32,Image> Vorschau;
		private Int32 Bildspalte
		  {get{return Vorschau==null?0:28;}}
		public Klappwahl()
		  :base()
		  {Tipp=null;}
		private ContextMenuStrip menue;
		protected override void Dispose(Boolean disposing)
		  {
			if(disposing && menue!=null)
			  {Verwerfen(menue);menue=null;}
			base.Dispose(disposing);
			}
		/// <summary>
		/// The Menueeintrag tags' images are disposed one by one before the strip itself.
		/// </summary>
		private static void Verwerfen(ContextMenuStrip m)
		  {
			foreach(ToolStripItem i in m.Items)
			  {
				Menueeintrag me=i.Tag as Menueeintrag;
				if(me!=null && me.Bild!=null)
				  {me.Bild.Dispose();}
				}
			m.Dispose();
		  }
		/// <summary>
		/// Unscaled width the widest item needs: its pixel width divided by Thema.Faktor, plus text
		/// inset, image column and 36 for the chevron area. Example: 120 px at factor 1.5 with a
		/// preview gives 80+8+28+36=152.
		/// </summary>
		public Double Breite
		  {
			get
			  {
				Int32 b=0;
				foreach(Object o in Items)
				  {b=Math.Max(b,Thema.Breite(Convert.ToString(o),Font));}
				return b/Thema.Faktor+TEXT+Bildspalte+36F;
			}
			}
		public ContextMenuStrip Liste
		  {get {return menue;}}
		public Boolean Offen
		  {get {return offen;}}
		private void Melde()
		  {if(IsHandleCreated) {AccessibilityNotifyClients(AccessibleEvents.StateChange,-1);}}
		public void Schliessen()
		  {if(menue!=null && menue.Visible)
		  {menue.Close();}}
		public void Oeffnen() {Oeffnen(true);}
		private void Oeffnen(Boolean tastatur)
		  {
			// Returning on an empty list also guarantees that m.Items[0] exists further down.
			if(!Enabled || Items.Count==0) {return;}
			if(menue!=null)
			  {Verwerfen(menue);}
			Klappliste m=new Klappliste();
			m.Tastatur=tastatur;
			m.Renderer=new Menuezeichner();
			m.Font=Font;
			m.ShowImageMargin=false;m.ShowCheckMargin=false;
			m.Padding=new Padding(1,0,1,0);m.DropShadowEnabled=true;
			m.AccessibleName=AccessibleName;
			m.HandleCreated+=delegate
			  {Fensterecken.Runde(m.Handle,ColorTranslator.ToWin32(Thema.FeldRand));};
			m.Opened+=delegate
			  {Menuezeichner.Runde(m);};
			m.Closed+=delegate
			  {offen=false;Invalidate();Melde();};
			// xm shifts the popup left by the difference between the entry padding (14) and the
			// field's text inset (8), so item text lines up with the field text. b starts at
			// Width-xm, so the popup reaches at least the field's right edge: Width 200 and xm -6
			// give 206.
			Int32 xm=Thema.S(TEXT)-Thema.S(14);
			Int32 b=Width-xm;
			for(Int32 i=0;i<Items.Count;i++)
			  {
				// Doubling & keeps it literal instead of marking a mnemonic.
				ToolStripMenuItem z=new ToolStripMenuItem(Convert.ToString(Items[i]).Replace("&","&&"));
				{Int32 n=i;
				z.Click+=delegate
				  {
					SelectedIndex=n;Focus();
					};}
				Menueeintrag e=new Menueeintrag();
				e.Liste=true;
				 e.Gewaehlt=i==SelectedIndex;
				z.Tag=e;
				if(Vorschau!=null)
				  {e.Bild=Vorschau(i,Thema.S(16));}
				z.Checked=e.Gewaehlt;
				z.AccessibleRole=AccessibleRole.MenuItem;
				z.BackColor=Thema.Feld;
				z.ForeColor=Thema.Text;
				z.Padding=new Padding(Thema.S(14),Thema.S(6),Thema.S(14),Thema.S(6));
				z.TextAlign=ContentAlignment.MiddleLeft;
				m.Items.Add(z);
				b=Math.Max(b,Thema.Breite(z.Text,Font)+Thema.S(36+Bildspalte));
				}
			if(Aktion.Length>0)
			  {
				ToolStripSeparator tr=new ToolStripSeparator();
				tr.BackColor=Thema.Feld;
				m.Items.Add(tr);
				ToolStripMenuItem z=new ToolStripMenuItem(Aktion.Replace("&","&&"));
				z.Click+=delegate
				  {
					Focus();
					if(AktionGewaehlt!=null) {AktionGewaehlt(this,EventArgs.Empty);}
					};
				Menueeintrag e=new Menueeintrag();
				e.Liste=true;
				// A nonempty AktionGesperrt switches the glyph and is also exposed as tooltip and
				// accessible description.
				e.Zeichen=AktionGesperrt.Length>0?'\uE72E':HINZUFUEGEN;
				z.Tag=e;
				if(AktionGesperrt.Length>0)
				  {z.ToolTipText=AktionGesperrt;
				   z.AccessibleDescription=AktionGesperrt;}
				z.BackColor=Thema.Feld;
				z.ForeColor=Thema.Text;
				z.Padding=new Padding(Thema.S(14),Thema.S(6),Thema.S(14),Thema.S(6));
				z.TextAlign=ContentAlignment.MiddleLeft;
				m.Items.Add(z);
				b=Math.Max(b,Thema.Breite(z.Text,Font)+Thema.S(64));
				}
			m.BackColor=Thema.Feld;
			m.ForeColor=Thema.Text;
			Int32 rd=Thema.S(4);
			// Leaves rd of space above the first and below the last entry inside the rounded
			// popup.
			m.Items[0].Margin=new Padding(0,rd,0,0);
			m.Items[m.Items.Count-1].Margin=new Padding(0,0,0,rd);
			// With AutoSize off, the height is summed by hand from each entry's fixed height and
			// margins; entry widths are b-2 because of the popup's 1-pixel side padding.
			Int32 h=2;
			foreach(ToolStripItem t in m.Items)
			  {
				t.AutoSize=false;
				if(t is ToolStripSeparator)
				  {t.Margin=new Padding(0,Thema.S(3),0,Thema.S(3));
				   t.Size=new Size(b-2,Thema.S(9));}
				else
				  {t.Size=new Size(b-2,Thema.S(32));}
				h+=t.Height+t.Margin.Vertical;
				}
			m.AutoSize=false;
			m.Size=new Size(b,h);
			menue=m;
			offen=true;
			Invalidate();
			Melde();
			Int32 cur=Math.Max(0,SelectedIndex);
			// Places the popup so that the selected row's centre sits on the field's centre: 2+rd,
			// plus cur rows of 32, plus half a row. With Height 32, rd 4 and cur 2 the offset is
			// 16-(2+4+64+16)=-70.
			m.Show(this,new Point(xm,Height/2-(2+rd+cur*Thema.S(32)+Thema.S(16))));
			if(SelectedIndex>=0 && SelectedIndex<m.Items.Count)
			  {m.Items[SelectedIndex].Select();}
			}
		protected override void OnMouseDown(MouseEventArgs e)
		   {
			 if(!Enabled || e.Button!=MouseButtons.Left) {return;}
			 Focus();
			 // Mouse openings pass false to Klappliste.Tastatur; the public Oeffnen passes true.
			 Oeffnen(false);
			 }
		protected override void OnMouseMove(MouseEventArgs e)
		  {
			if(!ueber) {ueber=true;Invalidate();}
			}
		protected override void OnMouseLeave(EventArgs e)
		  {ueber=false;Invalidate();}
		/// <summary>
		/// Claims the arrow, Home, End and Return keys so they reach OnKeyDown rather than dialog
		/// navigation.
		/// </summary>
		protected override Boolean IsInputKey(Keys k)
		  {
			switch(k&Keys.KeyCode)
			  {
				case Keys.Down:case Keys.Up:case Keys.Right:case Keys.Left:case Keys.Home:
				case Keys.End:case Keys.Return:
				  return true;
				}
			return base.IsInputKey(k);
			}
		protected override void OnKeyDown(KeyEventArgs e)
		  {
			if(e.KeyCode==Keys.F4 || e.KeyCode==Keys.Return
			   ||e.KeyCode==Keys.Space
			   || (e.Alt && e.KeyCode==Keys.Down))
			  {
				Oeffnen();
				e.Handled=true;
				return;
				}
			// Arrow keys step one entry and stop at the ends; with nothing selected (-1), Down
			// selects 0 and Up does nothing.
			Int32 n=Items.Count;
			Int32 i=SelectedIndex;
			if((e.KeyCode==Keys.Up || e.KeyCode==Keys.Left) && i>0) {i--;}
			else if((e.KeyCode==Keys.Down || e.KeyCode==Keys.Right) && i<n-1) {i++;}
			else if(e.KeyCode==Keys.Home) {i=0;}
			else if(e.KeyCode==Keys.End) {i=n-1;}
			else {return;}
			SelectedIndex=i;
			e.Handled=true;
			}
		protected override void OnKeyPress(KeyPressEventArgs e)
		   {
			// Type-ahead starts from the entry after the current one and wraps around. With five
			// items and index 3 selected, it checks 4, 0, 1, 2 and then 3. Space is skipped
			// because OnKeyDown uses it to open.
			if(Char.IsControl(e.KeyChar) || e.KeyChar==' ') {return;}
			String w=e.KeyChar.ToString();
			for(Int32 k=1;k<=Items.Count;k++)
			  {
				Int32 i=(Math.Max(0,SelectedIndex)+k)%Items.Count;
				if(Convert.ToString(Items[i]).StartsWith(w,StringComparison.CurrentCultureIgnoreCase))
				  {SelectedIndex=i;e.Handled=true;return;}
				}
			}
		protected override AccessibleObject CreateAccessibilityInstance()
		  {return new Zugang(this);}
		/// <summary>
		/// Presents the control to accessibility clients as a combo box whose value is the selected
		/// text; the Value setter ignores writes.
		/// </summary>
		private class Zugang: ControlAccessibleObject
		  {
			private readonly Klappwahl k;
			public Zugang(Klappwahl k)
			  :base(k)
			  {this.k=k;}
			public override AccessibleRole Role
			  {get {return AccessibleRole.ComboBox;}}
			public override String Value
			  {
				get {return k.SelectedItem==null?"":Convert.ToString(k.SelectedItem);}
				set {}
				}
			public override AccessibleStates State
			  {
				get {return base.State
					  |(k.offen?AccessibleStates.Expanded:AccessibleStates.Collapsed);}
				}
			public override String DefaultAction
			  {get {return Uebersetze(k.offen?"Schließen":"Öffnen");}}
			public override void DoDefaultAction()
			  {
				if(k.offen) {k.Schliessen();}else{k.Oeffnen();}
				}
			}
		/// <summary>
		/// Translates the default-action names; it returns them unchanged until replaced.
		/// </summary>
		public static Func<String,String> Uebersetze=s=>s;
		protected override void OnPaint(PaintEventArgs e)
		   {
			Graphics g=e.Graphics;
			Color n=Thema.Grund(this);
			using(SolidBrush p=new SolidBrush(n))
			  {g.FillRectangle(p,0,0,Width,Height);}
			g.SmoothingMode=SmoothingMode.AntiAlias;
			RectangleF r=new RectangleF(.5F,.5F,Width-1F,Height-1F);
			Color f=!Enabled?Sperre.Flaeche(Thema.Feld,n):(ueber || offen)?Thema.FeldHover:Thema.Feld;
			Thema.Fuelle(g,r,Thema.F(4),f);
			Boolean akzentRand=(Focused && ShowFocusCues || offen) && Enabled;
			if(akzentRand)
			  {
				// The accent border is at least 2 px wide and is inset by half its width so the
				// stroke stays inside the control.
				Single kd=Math.Max(2,Thema.F(1.5F));
				g.PixelOffsetMode=PixelOffsetMode.Half;
				Thema.Umriss(g,new RectangleF(kd/2,kd/2,Width-kd,Height-kd),
				  Thema.F(4),Thema.Akzent,kd);
				g.PixelOffsetMode=PixelOffsetMode.None;}
			else {Thema.Umriss(g,r,Thema.F(4),Enabled?Thema.FeldRandStark:Sperre.Flaeche(Thema.FeldRand,n),1);}
			Color s=Enabled?Thema.Text:Sperre.Schrift(Thema.Text,f);
			Color w=Enabled?Thema.Text2:Sperre.Schrift(Thema.Text2,f);
			Int32 wl=Thema.S(36);
			Rectangle wr=new Rectangle(Width-wl,0,wl-Thema.S(4),Height);
			// Uses the system glyph when Systemzeichen.Da is true, otherwise a chevron drawn with
			// lines.
			if(Systemzeichen.Da)
			  {
				g.SmoothingMode=SmoothingMode.None;
				Systemzeichen.Male(g,WINKEL,wr,w,Thema.S(12));
			}
			else
			  {
				Single gr=Thema.F(12);
				Zeichner.Winkel(g,new RectangleF(wr.X+(wr.Width-gr)/2,
				  (Height-gr)/2,gr,gr),w,Thema.F(1.5F),false);
				}
			g.SmoothingMode=SmoothingMode.None;
			String anzeige=SelectedItem==null?"":Convert.ToString(SelectedItem);
			Int32 textLinks=Thema.S(TEXT+Bildspalte);
			if(Vorschau!=null && SelectedIndex>=0)
			  {
				Int32 vg=Thema.S(16);
				// The preview is fetched anew on each paint and disposed afterwards. It is drawn
				// unscaled when exactly vg square, otherwise scaled into that square.
				using(Image vb=Vorschau(SelectedIndex,vg))
				 {
				 if(vb!=null)
				 {
				 if(vb.Width==vg && vb.Height==vg)
				   {g.DrawImageUnscaled(vb,Thema.S(TEXT),(Height-vg)/2);}
					 else
					   {g.InterpolationMode=InterpolationMode.HighQualityBicubic;
					   g.DrawImage(vb,new Rectangle(Thema.S(TEXT),(Height-vg)/2,
						 vg,vg));}
					 }
				 }
				 }
			// Text fills the space between the image column and the chevron area, with a width of
			// at least 1.
			Thema.Schreibe(g,anzeige,Font,new Rectangle(textLinks,0,Math.Max(1,Width-wl-textLinks),Height),
			  s,false,false);
			}
		}
	}
