using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Kontextmenü, das sich merkt, ob es gerade mit der Tastatur bedient wird.
	public class Klappliste:ContextMenuStrip
	{
		// Letzte Zeigerposition; int.MinValue heißt: noch keine.
		Point zuletzt=new Point(int.MinValue,0);
		// Gesetzt, solange die Tastatur bedient.
		public bool Tastatur;

		protected override bool ProcessDialogKey(Keys k)
		{
			if(!Tastatur){Tastatur=true;Invalidate();}
			return base.ProcessDialogKey(k);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// A mouse move event with an unchanged position does not count as movement.
			if(e.Location!=zuletzt)
			{
				// Eine echte Zeigerbewegung beendet die Tastaturbedienung.
				if(zuletzt.X!=int.MinValue&&Tastatur){Tastatur=false;Invalidate();}
				zuletzt=e.Location;
			}
			base.OnMouseMove(e);
		}
	}
}
