using System;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Taste mit einem Zeichen der Systemschrift oder, wo diese fehlt, einem Piktogramm. Eine
	// gesperrte Taste bleibt anwählbar, meldet einen Klick aber als Abgewiesen statt als Click.
	public class Zeichenknopf:Control
	{
		char glyphe=Nativ.GLYPH.BLANK;
		string bild="",tipp="";
		bool gesperrt,leer;

		// Klick, Leertaste oder Eingabe auf die gesperrte Taste.
		public event EventHandler Abgewiesen;

		public Zeichenknopf()
		{
			SetStyle(ControlStyles.UserPaint|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer
				|ControlStyles.ResizeRedraw|ControlStyles.Selectable,true);
			TabStop=true;
			AccessibleRole=AccessibleRole.PushButton;
		}

		public char Glyphe{get{return glyphe;}set{glyphe=value;Invalidate();}}
		// Name eines Piktogramms für Systeme ohne Symbolschrift.
		public string Bild{get{return bild;}set{bild=value??"";Invalidate();}}
		public bool Gesperrt{get{return gesperrt;}set{gesperrt=value;Invalidate();}}

		// Tipp und, da die Taste keinen Text trägt, ihr Name für Hilfsprogramme.
		public string Tipp
		{
			get{return tipp;}
			set{tipp=value??"";AccessibleName=tipp;Zeile.Tipp(this,tipp);}
		}

		public string Erklaerung
		{
			get{return AccessibleDescription??"";}
			set{AccessibleDescription=value;}
		}

		protected override void OnClick(EventArgs e)
		{
			if(gesperrt){if(Abgewiesen!=null)Abgewiesen(this,e);return;}
			base.OnClick(e);
		}

		protected override bool IsInputKey(Keys k)
		{
			return k==Keys.Space||k==Keys.Enter||base.IsInputKey(k);
		}

		// Eingabe löst beim Drücken aus, die Leertaste wie bei Schaltflächen erst beim Loslassen,
		// und nur, wenn sie hier gedrückt wurde: sonst schlösse das Loslassen gleich den Knopf
		// eines Fensters, das der Druck geöffnet hat. Auch für Verweis.
		internal static bool Klickt(KeyEventArgs e,bool runter,ref bool leer)
		{
			if(runter&&e.KeyCode==Keys.Space){leer=true;e.Handled=true;return false;}
			if(runter&&e.KeyCode==Keys.Enter){e.Handled=true;return true;}
			if(runter||e.KeyCode!=Keys.Space||!leer)return false;
			leer=false;
			e.Handled=true;
			return true;
		}

		protected override void OnKeyDown(KeyEventArgs e){base.OnKeyDown(e);if(Zeichenknopf.Klickt(e,true,ref leer))OnClick(EventArgs.Empty);}
		protected override void OnKeyUp(KeyEventArgs e){base.OnKeyUp(e);if(Zeichenknopf.Klickt(e,false,ref leer))OnClick(EventArgs.Empty);}

		protected override void OnGotFocus(EventArgs e){base.OnGotFocus(e);Invalidate();}
		protected override void OnLostFocus(EventArgs e){base.OnLostFocus(e);leer=false;Invalidate();}
	}
}
