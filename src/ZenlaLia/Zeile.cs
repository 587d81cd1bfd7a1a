using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Textzeile: einzeilig, mittig in der Höhe, zu lang mit Auslassung; dann zeigt der Tipp den
	// ganzen Text.
	public class Zeile:Label
	{
		// Gemeinsamer Tipp-Geber aller Bausteine; das Hauptfenster setzt seinen eigenen.
		public static ToolTip Helfer;

		public Zeile()
		{
			AutoSize=false;
			UseMnemonic=false;
			SetStyle(ControlStyles.OptimizedDoubleBuffer|ControlStyles.ResizeRedraw,true);
		}

		// Tipp über den gemeinsamen Helfer; ohne Helfer entsteht einer erst für echten Text.
		internal static void Tipp(Control c,string text)
		{
			if(Helfer==null)
			{
				if(string.IsNullOrEmpty(text))return;
				Helfer=new ToolTip();
			}
			Helfer.SetToolTip(c,text);
		}

		// Text eines Labels nach seiner Ausrichtung, einzeilig und senkrecht mittig.
		internal static void Schreibe(Graphics g,Label l,Font f,Color c)
		{
			ContentAlignment a=l.TextAlign;
			bool rechts=(a&(ContentAlignment.TopRight|ContentAlignment.MiddleRight|ContentAlignment.BottomRight))!=0;
			bool mitte=(a&(ContentAlignment.TopCenter|ContentAlignment.MiddleCenter|ContentAlignment.BottomCenter))!=0;
			Thema.Schreibe(g,l.Text??"",f,l.ClientRectangle,c,rechts,mitte);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Schreibe(e.Graphics,this,Font,Enabled?ForeColor:Sperre.Schrift(ForeColor,Thema.Grund(this)));
		}

		// Beim Betreten entscheidet die Breite, ob der Tipp den ganzen Text zeigt.
		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			string t=Text??"";
			Tipp(this,Thema.Breite(t,Font)>ClientSize.Width?t:null);
		}
	}
}
