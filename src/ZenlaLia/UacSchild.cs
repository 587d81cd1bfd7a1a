using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZenlaLia
{
	// Kleines Schild für Einträge, die Administratorrechte brauchen.
	public static class UacSchild
	{
		public static void Male(Graphics g,Rectangle r)
		{
			float x=r.X,y=r.Y,b=r.Width,h=r.Height,mx=x+b/2,my=y+h*0.45f;
			SmoothingMode alt=g.SmoothingMode;
			g.SmoothingMode=SmoothingMode.AntiAlias;
			using(GraphicsPath p=new GraphicsPath())
			{
				p.AddLine(mx,y+h*0.04f,x+b*0.9f,y+h*0.18f);
				p.AddBezier(x+b*0.9f,y+h*0.18f,x+b*0.9f,y+h*0.62f,x+b*0.72f,y+h*0.84f,mx,y+h*0.97f);
				p.AddBezier(mx,y+h*0.97f,x+b*0.28f,y+h*0.84f,x+b*0.1f,y+h*0.62f,x+b*0.1f,y+h*0.18f);
				p.CloseFigure();
				// Vier Felder, blau und gelb über Kreuz.
				Region alterAusschnitt=g.Clip;
				g.SetClip(p,CombineMode.Intersect);
				using(SolidBrush blau=new SolidBrush(Color.FromArgb(0x1E,0x5A,0xC8)))
				using(SolidBrush gelb=new SolidBrush(Color.FromArgb(0xF5,0xC2,0x1B)))
				{
					g.FillRectangle(blau,x,y,mx-x,my-y);
					g.FillRectangle(gelb,mx,y,x+b-mx,my-y);
					g.FillRectangle(gelb,x,my,mx-x,y+h-my);
					g.FillRectangle(blau,mx,my,x+b-mx,y+h-my);
				}
				g.Clip=alterAusschnitt;
				using(Pen s=new Pen(Color.FromArgb(0x33,0x3F,0x55),Math.Max(1f,b/16f)))g.DrawPath(s,p);
			}
			g.SmoothingMode=alt;
		}
	}
}
