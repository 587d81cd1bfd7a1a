using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Seitenleiste: Fläche in der Leistenfarbe, Träger der Leistenknöpfe; selbst nicht anwählbar.
	public class Leiste:Control
	{
		public Leiste()
		{
			SetStyle(ControlStyles.UserPaint|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer
				|ControlStyles.ResizeRedraw,true);
			SetStyle(ControlStyles.Selectable,false);
			TabStop=false;
		}

		// Immer die Leistenfarbe des Themas, auch nach einem Wechsel des Designs.
		public override Color BackColor{get{return Thema.Leiste;}set{}}
	}
}
