using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Grundlage der Zweitfenster: feste Breite, Inhalt von oben, Fuß mit Knöpfen von rechts.
	public class Dialogfenster:Form
	{
		// Höhe des Fußes und Lage seiner Knöpfe (ungeskaliert).
		const double FUSS=64,KNOPF_OBEN=16,KNOPF_HOEHE=32,RAND=20,ABSTAND=8;
		// Breite ohne Maßstab.
		protected readonly int B;
		protected readonly Karte fuss;
		readonly Dictionary<int,double> fussbreiten=new Dictionary<int,double>();

		// Zeigt sich, ohne den Fokus zu nehmen (Bildschuss im Prüfmodus).
		public bool OhneAktivierung;
		protected override bool ShowWithoutActivation{get{return OhneAktivierung;}}

		public Dialogfenster(string titel,int breite)
		{
			B=breite;
			Text=titel;
			AutoScaleMode=AutoScaleMode.None;
			Font=Thema.Schriftart(12.5f,false,false);
			FormBorderStyle=FormBorderStyle.FixedDialog;
			MaximizeBox=MinimizeBox=false;
			ShowIcon=false;
			ShowInTaskbar=false;
			StartPosition=FormStartPosition.Manual;
			BackColor=Thema.Flaeche;
			ForeColor=Thema.Text;
			fuss=new Karte();
			fuss.Art=1;
			fuss.Linie=true;
			// Gleich in voller Breite, damit rechts verankerte Knöpfe dort bleiben.
			Bau.Platz(fuss,0,0,B,FUSS);
			Controls.Add(fuss);
			ClientSize=new Size(Thema.S(B),Thema.S((float)FUSS));
		}

		// Fenstertitel: Inhalt und Programmname.
		public static string Titel(string text)
		{
			string p=Application.ProductName;
			return string.IsNullOrEmpty(p)?text:text+" – "+p;
		}

		// Knopf im Fuß; index 0 steht ganz rechts, jeder weitere links vom vorigen.
		public Knopf Fussknopf(string text,string art,string bild,int index,double breite,EventHandler klick)
		{
			fussbreiten[index]=breite;
			double rechts=B-RAND;
			foreach(KeyValuePair<int,double> k in fussbreiten)
				if(k.Key<index)rechts-=k.Value+ABSTAND;
			Knopf n=Bau.NeuKnopf(text,art,bild);
			Bau.Platz(n,rechts-breite,KNOPF_OBEN,breite,KNOPF_HOEHE);
			n.Anchor=AnchorStyles.Top|AnchorStyles.Right;
			n.TabIndex=index;
			if(klick!=null)n.Click+=klick;
			fuss.Controls.Add(n);
			return n;
		}

		// Inhalt ist y hoch; darunter der Fuß. knopf ist Vorgabe für Eingabe und Escape.
		public void Fertig(double y,Knopf knopf)
		{
			Bau.Platz(fuss,0,y,B,FUSS);
			ClientSize=new Size(Thema.S(B),fuss.Bottom);
			int tab=0;
			foreach(Control c in Controls)if(c!=fuss)tab=Math.Max(tab,c.TabIndex+1);
			fuss.TabIndex=tab;
			AcceptButton=CancelButton=knopf;
			ActiveControl=knopf;
		}

		// Nach einem Wechsel des Designs.
		public virtual void Umfaerben()
		{
			BackColor=Thema.Flaeche;
			ForeColor=Thema.Text;
			Thema.Faerbe(this);
			if(IsHandleCreated)Titelleiste();
			Invalidate(true);
		}

		void Titelleiste()
		{
			Nativ.Titelleiste(Handle,Thema.Dunkel,Thema.Dunkel?Thema.Rand:Color.Empty,Thema.Dunkel?Thema.Linie:Color.Empty);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			Titelleiste();
		}

		// Mittig über dem Besitzer, aber ganz im Arbeitsbereich.
		protected override void OnLoad(EventArgs e)
		{
			Rectangle o=Owner!=null?Owner.Bounds:Screen.PrimaryScreen.WorkingArea;
			Rectangle a=Screen.FromRectangle(o).WorkingArea;
			int x=o.X+(o.Width-Width)/2,y=o.Y+(o.Height-Height)/2;
			Location=new Point(Math.Max(a.Left,Math.Min(x,a.Right-Width)),Math.Max(a.Top,Math.Min(y,a.Bottom-Height)));
			base.OnLoad(e);
		}

		protected override bool ProcessCmdKey(ref Message msg,Keys keyData)
		{
			if(keyData==Keys.Escape){Close();return true;}
			return base.ProcessCmdKey(ref msg,keyData);
		}
	}
}
