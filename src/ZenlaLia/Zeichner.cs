using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZenlaLia
{
	// Strichzeichnungen für Stellen ohne Systemschrift; Maße als Anteile von r.
	public static class Zeichner
	{
		static Pen Stift(Color c,float breite)
		{
			Pen s=new Pen(c,breite);
			s.StartCap=LineCap.Round;s.EndCap=LineCap.Round;s.LineJoin=LineJoin.Round;
			return s;
		}

		static PointF P(RectangleF r,float x,float y){return new PointF(r.X+r.Width*x,r.Y+r.Height*y);}

		// Winkel nach unten; auf: nach oben.
		public static void Winkel(Graphics g,RectangleF r,Color c,float breite,bool auf)
		{
			float a=auf?0.66f:0.34f,b=auf?0.34f:0.66f;
			using(Pen s=Stift(c,breite))
				g.DrawLines(s,new PointF[]{P(r,0.18f,a),P(r,0.5f,b),P(r,0.82f,a)});
		}

		// Zwei versetzte gerundete Quadrate; vom hinteren nur, was vorn nicht verdeckt.
		public static void Kopie(Graphics g,RectangleF r,Color c,float breite)
		{
			float e=r.Width*0.1f;
			RectangleF vorn=new RectangleF(r.X+r.Width*0.34f,r.Y+r.Height*0.34f,r.Width*0.52f,r.Height*0.52f);
			using(Pen s=Stift(c,breite))
			{
				using(GraphicsPath p=Thema.Rund(vorn,e))g.DrawPath(s,p);
				float x=r.X+r.Width*0.14f,y=r.Y+r.Height*0.14f,d=2*e;
				using(GraphicsPath p=new GraphicsPath())
				{
					p.AddLine(x,r.Y+r.Height*0.66f,x,y+e);
					p.AddArc(x,y,d,d,180,90);
					p.AddLine(x+e,y,r.X+r.Width*0.66f,y);
					g.DrawPath(s,p);
				}
			}
		}

		// Mondsichel: großer Kreis, aus dem oben rechts ein gleich großer Kreis herausgeschnitten ist.
		public static void Mond(Graphics g,RectangleF r,Color c,float breite)
		{
			float rad=Math.Min(r.Width,r.Height)*0.36f;
			PointF m=P(r,0.5f,0.5f);
			double th=-45,ab=rad*1.05;
			double al=Math.Acos(ab/(2*rad))*180/Math.PI;
			float mx=m.X+(float)(ab*Math.Cos(th*Math.PI/180)),my=m.Y+(float)(ab*Math.Sin(th*Math.PI/180));
			using(GraphicsPath p=new GraphicsPath())
			using(Pen s=Stift(c,breite))
			{
				p.AddArc(m.X-rad,m.Y-rad,2*rad,2*rad,(float)(th+al),(float)(360-2*al));
				p.AddArc(mx-rad,my-rad,2*rad,2*rad,(float)(th+180+al),(float)(-2*al));
				p.CloseFigure();
				g.DrawPath(s,p);
			}
		}
	}
}
