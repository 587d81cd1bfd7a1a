/*
 * Draws a thin pill-shaped progress bar: a full-width track and, above zero, a filled part in
 * proportion to the value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Schmaler Fortschrittsbalken; Wert in Prozent.
	public class Laufbalken:Control
	{
		int wert;

		public Laufbalken()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer|ControlStyles.AllPaintingInWmPaint|ControlStyles.UserPaint
				|ControlStyles.ResizeRedraw,true);
			SetStyle(ControlStyles.Selectable,false);
			TabStop=false;
			AccessibleRole=AccessibleRole.ProgressBar;
		}

		public int Wert
		{
			get{return wert;}
			// Values outside the range are clamped, so 150 becomes 100, and the bar repaints only
			// on a real change.
			set{value=Math.Max(0,Math.Min(100,value));if(wert!=value){wert=value;Invalidate();}}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g=e.Graphics;
			g.Clear(Thema.Grund(this));
			Thema.Glatt(g);
			float h=Height;
			Thema.Fuelle(g,new RectangleF(0,0,Width,h),h/2,Thema.Balken);
			float b=Width*wert/100f;
			// The filled width is never below the height, so 1% still shows one round cap.
			if(b>0)Thema.Fuelle(g,new RectangleF(0,0,Math.Max(b,h),h),h/2,Thema.Akzent);
		}
	}
}
