/*
 * Draws a one-line status message whose kind picks its colours. A kind other than 0 can add a
 * tinted rounded strip with a coloured left bar, then a round dot holding a small symbol, and each
 * of these moves the text start further right. Every property change repaints, and text changes
 * can be announced to screen readers.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Meldezeile mit Zustand. Art: 0 ohne Zeichen, 1 Auskunft/läuft, 2 gut, 3 Warnung,
	// 4 Fehler, 5 neutrale Aussage.
	public class Hinweis:Control
	{
		int art;
		bool leiste=true,stark;
		float punkt;
		// Seitenbalken auf getönter Fläche.
		public bool Leiste{get{return leiste;}set{leiste=value;Invalidate();}}
		// Schrift in der Zustandsfarbe.
		public bool Stark{get{return stark;}set{stark=value;Invalidate();}}
		// Durchmesser des Zustandspunkts (ungeskaliert); 0 heißt keiner.
		public float Punkt{get{return punkt;}set{punkt=value;Invalidate();}}
		// Änderungen den Hilfsmitteln (Sprachausgabe) melden.
		public bool Ansagen;

		public Hinweis()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer|ControlStyles.AllPaintingInWmPaint|ControlStyles.UserPaint
				|ControlStyles.ResizeRedraw|ControlStyles.SupportsTransparentBackColor,true);
			// The control is not selectable and has no tab stop, so focus skips the message.
			SetStyle(ControlStyles.Selectable,false);
			TabStop=false;
			AccessibleRole=AccessibleRole.StaticText;
		}

		public int Art{get{return art;}set{art=value;Invalidate();}}

		public void Zeige(int art,string text)
		{
			Art=art;
			Text=text;
		}

		// Zustandsfarbe und ihr heller Ton; auch für Plakette.
		internal static Color Farbe(int art)
		{
			switch(art)
			{
				case 1:return Thema.Akzent;
				case 2:return Thema.Ok;
				case 3:return Thema.Warn;
				case 4:return Thema.Fehler;
				case 5:return Thema.Offen;
				default:return Thema.Text;
			}
		}

		internal static Color Ton(int art)
		{
			switch(art)
			{
				case 2:return Thema.OkTon;
				case 3:return Thema.WarnTon;
				case 4:return Thema.FehlerTon;
				// Kind 1 gets the band tint rather than a state tone, and kinds 0 and 5 fall back
				// to the field colour.
				case 1:return Thema.Band;
				default:return Thema.Feld;
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
			// The announcement is made only when Ansagen is set and the window handle already
			// exists.
			if(Ansagen&&IsHandleCreated)AccessibilityNotifyClients(AccessibleEvents.NameChange,-1);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g=e.Graphics;
			g.Clear(Thema.Grund(this));
			Thema.Glatt(g);
			int x=0;
			if(leiste&&art!=0)
			{
				RectangleF r=new RectangleF(0,0,Width,Height);
				float rund=Thema.F(4);
				Thema.Fuelle(g,r,rund,Ton(art));
				using(GraphicsPath p=Thema.Rund(r,rund))
				using(SolidBrush b=new SolidBrush(Farbe(art)))
				{
					// Clipping to the rounded shape keeps the 3-unit bar inside the rounded left
					// corners.
					g.SetClip(p);
					g.FillRectangle(b,0,0,Thema.F(3),Height);
					g.ResetClip();
				}
				// The dot or text starts 12 units in only when the strip is drawn.
				x=Thema.S(12);
			}
			if(punkt>0&&art!=0)
			{
				float d=Thema.F(punkt);
				// The circle is shifted half a pixel and shrunk by one so its smoothed edge stays
				// inside the diameter; with d=10 it is 9 wide and vertically centred.
				RectangleF k=new RectangleF(x+0.5f,(Height-d)/2f+0.5f,d-1,d-1);
				using(SolidBrush b=new SolidBrush(Farbe(art)))g.FillEllipse(b,k);
				Zeichen(g,k);
				// The next part starts after the diameter rounded up plus a gap; if d is 9.5 and
				// S(6) is 6, x grows by 16.
				x+=(int)Math.Ceiling(d)+Thema.S(6);
			}
			// Stark colours the text only for kinds 1 to 4, and kind 5 keeps the normal text
			// colour.
			Color c=stark&&art>=1&&art<=4?Farbe(art):Thema.Text;
			Thema.Schreibe(g,Text,Font,new Rectangle(x,0,Math.Max(0,Width-x),Height),c,false,false);
		}

		// Zeichen im Punkt: i, Haken, !, Kreuz, Strich.
		void Zeichen(Graphics g,RectangleF k)
		{
			Func<float,float,PointF> P=(a,b)=>new PointF(k.X+k.Width*a,k.Y+k.Height*b);
			// The stroke is 12% of the dot and at least 1 pixel wide, and the dots are 1.4 strokes
			// wide to match the lines.
			float w=Math.Max(1f,k.Width*0.12f);
			using(Pen s=new Pen(Thema.AufZustand,w))
			using(SolidBrush f=new SolidBrush(Thema.AufZustand))
			{
				s.StartCap=s.EndCap=LineCap.Round;s.LineJoin=LineJoin.Round;
				// The default draws a dash for kind 5 and any other value; kind 0 never arrives
				// here, because OnPaint needs art!=0.
				switch(art)
				{
					case 1:
						g.FillEllipse(f,k.X+k.Width*0.5f-w*0.7f,k.Y+k.Height*0.29f-w*0.7f,w*1.4f,w*1.4f);
						g.DrawLine(s,P(0.5f,0.46f),P(0.5f,0.73f));break;
					case 2:g.DrawLines(s,new PointF[]{P(0.29f,0.52f),P(0.44f,0.67f),P(0.72f,0.37f)});break;
					case 3:
						g.DrawLine(s,P(0.5f,0.27f),P(0.5f,0.55f));
						g.FillEllipse(f,k.X+k.Width*0.5f-w*0.7f,k.Y+k.Height*0.72f-w*0.7f,w*1.4f,w*1.4f);break;
					case 4:
						g.DrawLine(s,P(0.34f,0.34f),P(0.66f,0.66f));
						g.DrawLine(s,P(0.66f,0.34f),P(0.34f,0.66f));break;
					default:g.DrawLine(s,P(0.32f,0.5f),P(0.68f,0.5f));break;
				}
			}
		}
	}
}
