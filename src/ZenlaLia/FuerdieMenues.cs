using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ZenlaLia;

namespace ZenlaLia
{
	// Farben des Haus-Menüs aus dem Thema.
	public class Menuefarben:ProfessionalColorTable
	{
		public override Color ToolStripDropDownBackground{get{return Thema.Feld;}}
		public override Color MenuBorder{get{return Thema.FeldRand;}}
		public override Color MenuItemBorder{get{return Thema.FeldRand;}}
		public override Color MenuItemSelected{get{return Thema.FeldHover;}}

		public override Color MenuItemSelectedGradientBegin{get{return Thema.FeldHover;}}
		public override Color MenuItemSelectedGradientEnd{get{return Thema.FeldHover;}}

		public override Color ImageMarginGradientBegin{get{return Thema.Feld;}}
		public override Color ImageMarginGradientMiddle{get{return Thema.Feld;}}
		public override Color ImageMarginGradientEnd{get{return Thema.Feld;}}
		public override Color SeparatorDark{get{return Thema.Trenner;}}
		public override Color SeparatorLight{get{return Thema.Feld;}}
	}

	// Tag-Träger für einen Menüeintrag: Zeichen oder Bild, Schild und Listenzustand.
	public class Menueeintrag
	{
		public char Zeichen;      // Zeichen aus der Systemschrift, 0 = keines
		public bool Schild;       // UAC-Schild am rechten Rand
		public bool Liste;        // Eintrag einer Auswahlliste

		public bool Gewaehlt;     // bei Liste: der gewählte Eintrag

		// Bild links neben dem Text, hat Vorrang vor dem Zeichen.
		public Image Bild;

		public Menueeintrag(){}
	}

	// Zeichnet ToolStrip-Menüs im Haus-Stil: Thema-Flächen, runde Kanten, hinterlegter
	// Eintrag unter dem Zeiger, Akzentstreifen für den gewählten Eintrag.
	public class Menuezeichner:ToolStripProfessionalRenderer
	{
		public const float ECKE=8f;
		public const int SPALTE=28;
		public const int RAND=16;
		public const float NEBEN=12f; // Schriftgrad der Kurztasten

		public Menuezeichner() : base(new Menuefarben())
		{
			// The menu border is drawn in OnRenderToolStripBorder, so the base class's rounded
			// edges are switched off.
			RoundedEdges=false;
		}

		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			using(SolidBrush tapete=new SolidBrush(Thema.Feld))
				e.Graphics.FillRectangle(tapete,e.AffectedBounds);
		}

		// Gerundeter Rand um das ganze Menü.
		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			Thema.Glatt(e.Graphics);
			Thema.Umriss(e.Graphics,new RectangleF(0.5f,0.5f,e.ToolStrip.Width-1,e.ToolStrip.Height-1),
				Thema.F(ECKE),Thema.FeldRandStark,1f);
			e.Graphics.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.None;
			e.Graphics.PixelOffsetMode=System.Drawing.Drawing2D.PixelOffsetMode.None;
		}

		// Schneidet die Klappliste auf die gerundete Form zu.
		public static void Runde(ToolStripDropDown m)
		{
			// Region needs a handle and a positive size. A menu that is not shown yet or has no
			// size stays unclipped.
			if(!m.IsHandleCreated||m.Width<=0||m.Height<=0)
				return;
			using(System.Drawing.Drawing2D.GraphicsPath p=
				Thema.Rund(new RectangleF(0,0,m.Width,m.Height),Thema.F(ECKE)))
			{
				// The previous region is disposed only after the new one is assigned, so the menu
				// is never left without a region.
				Region alt=m.Region;
				m.Region=new Region(p);
				if(alt!=null)
					alt.Dispose();
			}
		}

		// Die Bildspalte bleibt ungemalt.
		protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
		{
		}

		// Hinterlegung unter dem Zeiger bzw. für den gewählten Listeneintrag, dazu der Akzentstreifen.
		protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
		{
			Graphics g=e.Graphics;
			using(SolidBrush tapete=new SolidBrush(Thema.Feld))
				g.FillRectangle(tapete,0,0,e.Item.Width,e.Item.Height);
			// For list entries, the fill covers both the hovered and the chosen entry, while the
			// accent strip marks only the chosen one. For plain entries, both follow the hover.
			Menueeintrag n=e.Item.Tag as Menueeintrag;
			bool liste=n!=null&&n.Liste;
			bool hinterlegt=e.Item.Selected||(liste&&n.Gewaehlt);
			bool streifen=liste?n.Gewaehlt:e.Item.Selected;
			if(hinterlegt)
			{
				g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				if(liste)
					g.PixelOffsetMode=System.Drawing.Drawing2D.PixelOffsetMode.Half;
				Thema.Fuelle(g,new RectangleF(Thema.F(4),1,e.Item.Width-Thema.F(8),e.Item.Height-2),
					Thema.F(4),Thema.FeldHover);
				if(streifen)
				{
					float h=Thema.F(16),z=(e.Item.Height-h)/2;
					Thema.Fuelle(g,new RectangleF(Thema.F(6),z,Thema.F(3),h),Thema.F(1.5f),
						e.Item.Enabled?Thema.Akzent:Thema.Text3);
				}
				// Bei Tastaturbedienung bekommt der Eintrag unter der Auswahl in einer Liste einen Fokusrahmen.
				Klappliste km=e.ToolStrip as Klappliste;
				// The outline appears only while the menu is being driven from the keyboard, so
				// hovering with the mouse does not show it.
				if(liste&&e.Item.Selected&&km!=null&&km.Tastatur)
				{
					float fd=Thema.F(2);
					Thema.Umriss(g,new RectangleF(fd+1,1,e.Item.Width-2*fd-2,e.Item.Height-2),
						Thema.F(5),Thema.Text,2);
				}
				// Smoothing and pixel offset are reset so later item painting on the same Graphics
				// draws sharp.
				g.PixelOffsetMode=System.Drawing.Drawing2D.PixelOffsetMode.None;
				g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.None;
			}
		}

		// Den Systemhaken im Bildspalten-Bereich unterdrücken.
		protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
		{
		}

		protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
		{
			using(SolidBrush br=new SolidBrush(Thema.Feld))
				e.Graphics.FillRectangle(br,0,0,e.Item.Width,e.Item.Height);
			int y=e.Item.Height/2;
			using(Pen s=new Pen(Thema.Trenner))
				e.Graphics.DrawLine(s,0,y,e.Item.Width,y);
		}

		// Ob ein Eintrag des Menüs ein Bild oder Zeichen trägt; dann rückt der Text für alle ein.
		public static bool MitZeichen(ToolStrip m)
		{
			foreach(ToolStripItem t in m.Items)
			{
				Menueeintrag n=t.Tag as Menueeintrag;
				if(n!=null&&(n.Bild!=null||(n.Zeichen!=0&&Systemzeichen.Da)))
					return true;
			}
			return false;
		}

		// Text, Kurztaste rechts klein und grau, Bild oder Zeichen links, Schild rechts.
		protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
		{
			// The Right flag marks the shortcut text, which is drawn right-aligned in the smaller
			// secondary font and gets no icon.
			bool kurztaste=(e.TextFormat&TextFormatFlags.Right)!=0;
			// The text indents by an extra column for every entry as soon as any entry in the menu
			// carries an icon, so labels line up. An entry Width of at least 1 keeps the rectangle
			// valid when items are narrow.
			int einzug=Thema.S(RAND)+(!kurztaste&&e.ToolStrip!=null&&MitZeichen(e.ToolStrip)?Thema.S(SPALTE):0);
				Rectangle r=new Rectangle(einzug,0,Math.Max(1,e.Item.Width-Thema.S(RAND)-einzug),e.Item.Height);
			Font f=kurztaste?Thema.Schriftart(NEBEN,false,false):e.TextFont;
			Color c=kurztaste?Thema.Text2
				:(!e.Item.Enabled?Sperre.Schrift(Thema.Text,
					e.Item.Selected?Thema.FeldHover:Thema.Feld):Thema.Text);
			TextFormatFlags fl=(kurztaste?TextFormatFlags.Right:TextFormatFlags.Left)|TextFormatFlags.VerticalCenter
				|TextFormatFlags.SingleLine|TextFormatFlags.NoPadding|TextFormatFlags.HidePrefix;
			TextRenderer.DrawText(e.Graphics,e.Text,f,r,c,fl);

			Menueeintrag n=e.Item.Tag as Menueeintrag;
			// The icon and shield are drawn only once per item, during the main text call.
			if(kurztaste||n==null)
				return;
			if(n.Bild!=null)
			{
				// Bilder auf 16 px gebracht, passende ungestreckt.
				int s=Thema.S(16);
				// A bitmap that is already 16 scaled pixels is drawn unscaled to stay crisp. Any
				// other size is resampled into that square.
				if(n.Bild.Width==s&&n.Bild.Height==s)
					e.Graphics.DrawImageUnscaled(n.Bild,Thema.S(RAND),(e.Item.Height-s)/2);
				else
				{
					e.Graphics.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
					e.Graphics.DrawImage(n.Bild,new Rectangle(Thema.S(RAND),(e.Item.Height-s)/2,s,s));
				}
			}
			else if(n.Zeichen!=0)
				Systemzeichen.Male(e.Graphics,n.Zeichen,
					new Rectangle(Thema.S(RAND),0,Thema.S(RAND),e.Item.Height),c,Thema.S(16));
			// The shield sits 14 scaled pixels in from the right edge and is vertically centred.
			if(n.Schild)
			{
					int s=Thema.S(16);
				UacSchild.Male(e.Graphics,new Rectangle(e.Item.Width-Thema.S(14)-s,(e.Item.Height-s)/2,s,s));
			}
		}

		protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
		{
			if(e.Image==null)
				return;
						e.Graphics.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			e.Graphics.DrawImage(e.Image,new Rectangle(e.ImageRectangle.X,
				(e.Item.Height-e.Image.Height)/2,e.Image.Width,e.Image.Height));
		}

		// Piktogramm in der gewünschten Farbe und Größe.
		public static Bitmap Zeichen(string art,Color c,int px)
		{
			return Piktogramm.Bild(art,c,px);
		}
	}
}
