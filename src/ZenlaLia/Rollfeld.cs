using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Rollende Fläche für die Karten.
	public class Rollfeld:Panel
	{
		public Rollfeld()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer|ControlStyles.AllPaintingInWmPaint,true);
			BackColor=Thema.Flaeche;
		}

		// Alles neu zeichnen, etwa nach einem Wechsel des Designs.
		public void Neuzeichnen()
		{
			Invalidate(true);
			if(IsHandleCreated)Update();
		}

	}
}
