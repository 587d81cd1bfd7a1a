using System;
using System.Drawing;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Eingabe- und Wertefeld: gerundete Fläche mit Rand im Nichtclientbereich, der Text darin
	// eingerückt und senkrecht mittig. Leer zeigt es den Platzhalter; Zustand 2 färbt es grün,
	// 4 rot. Unter Mono kommen Rand und Maße aus dessen Fenstersystem statt aus user32.
	public class Textfeld:TextBox
	{
		bool wert,betont,halte;
		int zustand,einzeilig,zeilen=1;
		string platzhalter="";
		Font platzSchrift;
		// Textfläche im Fenster, zuletzt aus WM_NCCALCSIZE
		Rectangle innen;

		[DllImport("user32.dll")]
		static extern IntPtr GetWindowDC(IntPtr hwnd);
		[DllImport("user32.dll")]
		static extern int ReleaseDC(IntPtr hwnd,IntPtr dc);
		[DllImport("user32.dll")]
		static extern bool RedrawWindow(IntPtr hwnd,IntPtr rect,IntPtr region,uint flags);
		[DllImport("user32.dll")]
		static extern bool HideCaret(IntPtr hwnd);
		[DllImport("user32.dll")]
		static extern bool ShowCaret(IntPtr hwnd);

		public Textfeld()
		{
			BorderStyle=BorderStyle.None;
			AutoSize=false;
			// Monos TextBox trägt ein eigenes Bearbeiten-Menü, das vor dem ContextMenuStrip des
			// Nutzers gezeigt würde.
			if(Xplat.Da)ContextMenu=null;
			Farben();
		}

		// Wertefeld: schwächerer Rand als ein Eingabefeld.
		public bool Wert{get{return wert;}set{wert=value;Farben();RandNeu();}}

		// 0 neutral, 2 stimmt (grün), 4 weicht ab (rot).
		public int Zustand
		{
			get{return zustand;}
			set{if(zustand==value)return;zustand=value;Farben();RandNeu();}
		}

		public string Platzhalter
		{
			get{return platzhalter;}
			set{value=value??"";if(value==platzhalter)return;platzhalter=value;Invalidate();}
		}

		public Font PlatzhalterSchrift{get{return platzSchrift;}set{platzSchrift=value;Invalidate();}}

		// Kräftiger Platzhalter in Akzentfarbe, etwa die Einladung, eine Datei herzuziehen.
		public bool PlatzhalterBetont{get{return betont;}set{if(betont==value)return;betont=value;Invalidate();}}

		// Höhe des Bands oben, in dem einzeiliger Text mittig steht; 0: die ganze Höhe.
		public int Einzeilig{get{return einzeilig;}set{einzeilig=value;NeuBerechnen();}}

		public override bool Multiline
		{
			get{return base.Multiline;}
			set
			{
				halte=true;
				try{base.Multiline=value;}finally{halte=false;}
				Zaehle();
				NeuBerechnen();
			}
		}

		Color Flaeche
		{
			get
			{
				Color f=zustand==2?Thema.OkTon:zustand==4?Thema.FehlerTon:Thema.Feld;
				return Enabled?f:Sperre.Flaeche(f,Thema.Grund(this));
			}
		}

		// Setzt Fläche und Schrift nach Zustand und Design; ein Wechsel zeichnet auch den Rand neu.
		void Farben()
		{
			Color f=Flaeche,s=Enabled?Thema.Text:Sperre.Schrift(Thema.Text,f);
			bool neu=false;
			if(BackColor!=f){BackColor=f;neu=true;}
			if(ForeColor!=s){ForeColor=s;neu=true;}
			if(neu)RandNeu();
		}

		void Zaehle()
		{
			int n=1;
			if(base.Multiline)foreach(char c in Text)if(c=='\n')n++;
			zeilen=n;
		}

		// Thema.Faerbe meldet einen Designwechsel nur über Invalidate.
		protected override void OnInvalidated(InvalidateEventArgs e)
		{
			base.OnInvalidated(e);
			Farben();
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			Farben();
			RandNeu();
		}

		protected override void OnGotFocus(EventArgs e){base.OnGotFocus(e);RandNeu();}
		protected override void OnLostFocus(EventArgs e){base.OnLostFocus(e);RandNeu();}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			if(base.Multiline){int z=zeilen;Zaehle();if(z!=zeilen)NeuBerechnen();}
			// Das Feld zeichnet beim Tippen nur Teile neu; der Platzhalter muss ganz gehen oder kommen.
			if(platzhalter.Length>0)Invalidate();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			halte=true;
			try{base.OnFontChanged(e);}finally{halte=false;}
			NeuBerechnen();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			halte=true;
			try{base.OnHandleCreated(e);}finally{halte=false;}
		}

		// Mono setzt ein einzeiliges Feld auf die Höhe der Schrift; hier gilt die verlangte Höhe.
		protected override void SetBoundsCore(int x,int y,int b,int h,BoundsSpecified s)
		{
			if(!Xplat.Da){base.SetBoundsCore(x,y,b,h,s);return;}
			if(halte)h=Height;
			if(base.Multiline)base.SetBoundsCore(x,y,b,h,s);
			else Xplat.Grenzen(this,x,y,b,h,s);
		}

		// Ränder neu berechnen lassen (wie SWP_FRAMECHANGED).
		void NeuBerechnen()
		{
			if(!IsHandleCreated)return;
			if(Xplat.Da)Xplat.Rufe("RequestNCRecalc",Handle);
			else Nativ.SetWindowPos(Handle,IntPtr.Zero,0,0,0,0,0x37);
		}

		// Rand neu zeichnen lassen (RDW_INVALIDATE|RDW_FRAME).
		void RandNeu()
		{
			if(!IsHandleCreated)return;
			if(Xplat.Da)Xplat.Rufe("InvalidateNC",Handle);
			else RedrawWindow(Handle,IntPtr.Zero,IntPtr.Zero,0x401);
		}

		protected override void WndProc(ref Message m)
		{
			switch(m.Msg)
			{
				case 0x83:	// WM_NCCALCSIZE
					Innen(m.LParam);
					m.Result=IntPtr.Zero;
					return;
				case 0x85:	// WM_NCPAINT
					MaleRand(ref m);
					m.Result=IntPtr.Zero;
					return;
				case 0xA1:	// WM_NCLBUTTONDOWN: ein Klick auf den Rand gilt dem Feld
					Focus();
					break;
			}
			base.WndProc(ref m);
			if(m.Msg==0x0F&&platzhalter.Length>0&&TextLength==0)MalePlatzhalter();
		}

		// Rückt die Textfläche ein: waagrecht um 8 (mehrzeilig 6) Einheiten, senkrecht so, dass
		// die Zeilen mittig stehen, einzeilig mittig im Band Einzeilig. Mehrzeilig gleicht der
		// Aufrufer den Unterschied mit EM_SETMARGINS aus; unter Mono erreicht diese Nachricht das
		// Feld nicht, dort bleibt es bei 8.
		void Innen(IntPtr p)
		{
			Nativ.RECT r=(Nativ.RECT)Marshal.PtrToStructure(p,typeof(Nativ.RECT));
			int b=r.R-r.L,h=r.B-r.T,z=Font.Height;
			bool mehr=base.Multiline;
			int inhalt=mehr?z*zeilen:z;
			int band=!mehr&&einzeilig>0?Math.Min(einzeilig,h):h;
			int o=Math.Max(1,(band-inhalt)/2),s=Thema.S(mehr&&!Xplat.Da?6:8);
			innen=new Rectangle(s,o,Math.Max(0,b-2*s),Math.Max(0,mehr?h-2*o:Math.Min(inhalt,h-o)));
			r.L+=innen.X;r.T+=innen.Y;r.R=r.L+innen.Width;r.B=r.T+innen.Height;
			Marshal.StructureToPtr(r,p,false);
		}

		void MaleRand(ref Message m)
		{
			if(Xplat.Da)
			{
				PaintEventArgs pe=Xplat.Anfang(ref m,Handle);
				if(pe==null)return;
				try{MaleRand(pe.Graphics);}
				finally{Xplat.Ende(ref m,Handle,pe);}
				return;
			}
			IntPtr dc=GetWindowDC(Handle);
			if(dc==IntPtr.Zero)return;
			try
			{
				using(Graphics g=Graphics.FromHdc(dc))
				{
					g.ExcludeClip(innen);
					MaleRand(g);
				}
			}
			finally{ReleaseDC(Handle,dc);}
		}

		// Fläche mit Rand; mit Fokus ein kräftiger Rand in Akzent- oder Zustandsfarbe.
		void MaleRand(Graphics g)
		{
			Color n=Thema.Grund(this),f=Flaeche;
			using(SolidBrush b=new SolidBrush(n))
				g.FillRectangle(b,0,0,Width,Height);
			Thema.Glatt(g);
			RectangleF fl=new RectangleF(0.5f,0.5f,Width-1,Height-1);
			float rd=Thema.F(4);
			Thema.Fuelle(g,fl,rd,f);
			Color z=zustand==2?Thema.Ok:zustand==4?Thema.Fehler:Color.Empty;
			if(Focused&&Enabled)
			{
				float d=Math.Max(2,Thema.F(1.5f));
				Thema.Umriss(g,new RectangleF(d/2,d/2,Width-d,Height-d),rd,z.IsEmpty?Thema.Akzent:z,d);
			}
			else
			{
				Color r=!z.IsEmpty?z:wert?Thema.FeldRand:Thema.FeldRandStark;
				Thema.Umriss(g,fl,rd,Enabled?r:Sperre.Flaeche(r,n),1);
			}
		}

		void MalePlatzhalter()
		{
			Color c=betont?Thema.Akzent:Thema.Text3;
			if(!Enabled)c=Sperre.Schrift(c,BackColor);
			// Auf frischem Grund, da ein Neuzeichnen nur eines Teils des Felds ihn sonst über sich
			// selbst fallen ließe; die Schreibmarke ist dabei versteckt, sonst bliebe ihr Strich stehen.
			bool marke=!Xplat.Da||Xplat.Marke(Handle);
			if(marke)Marke(false);
			try
			{
				using(Graphics g=CreateGraphics())
				using(SolidBrush b=new SolidBrush(BackColor))
				{
					g.FillRectangle(b,ClientRectangle);
					TextRenderer.DrawText(g,platzhalter,platzSchrift??Font,ClientRectangle,c,TextFormatFlags.VerticalCenter
						|TextFormatFlags.SingleLine|TextFormatFlags.EndEllipsis|TextFormatFlags.NoPrefix);
				}
			}
			finally{if(marke)Marke(true);}
		}

		// Schreibmarke verstecken bzw. wieder zeigen; unter Windows ohne eigene Marke wirkungslos,
		// unter Mono nur für eine gezeigte Marke gerufen.
		void Marke(bool an)
		{
			if(Xplat.Da)Xplat.Rufe("CaretVisible",Handle,an);
			else if(an)ShowCaret(Handle);
			else HideCaret(Handle);
		}

		// Was Windows über user32 gibt, holt sich das Feld unter Mono aus dessen Fenstersystem
		// (System.Windows.Forms.XplatUI, intern).
		static class Xplat
		{
			public static readonly bool Da=Type.GetType("Mono.Runtime")!=null;
			static readonly Type typ=Da?typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI"):null;
			static Action<Control,int,int,int,int,BoundsSpecified> grenzen;

			static MethodInfo M(string name)
			{
				return typ==null?null:typ.GetMethod(name,BindingFlags.NonPublic|BindingFlags.Static);
			}

			public static void Rufe(string name,IntPtr hwnd)
			{
				MethodInfo mi=M(name);
				if(mi!=null)mi.Invoke(null,new object[]{hwnd});
			}

			public static void Rufe(string name,IntPtr hwnd,bool wert)
			{
				MethodInfo mi=M(name);
				if(mi!=null)mi.Invoke(null,new object[]{hwnd,wert});
			}

			// Ob die Schreibmarke gerade in diesem Fenster gezeigt wird (XplatUIX11.Caret).
			public static bool Marke(IntPtr hwnd)
			{
				Type x=typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
				FieldInfo f=x==null?null:x.GetField("Caret",BindingFlags.NonPublic|BindingFlags.Static);
				object c=f==null?null:f.GetValue(null);
				if(c==null)return false;
				BindingFlags b=BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance;
				return (IntPtr)c.GetType().GetField("Hwnd",b).GetValue(c)==hwnd&&(bool)c.GetType().GetField("Visible",b).GetValue(c);
			}

			// Zeichenfläche über dem ganzen Fenster für den Nichtclientbereich.
			public static PaintEventArgs Anfang(ref Message m,IntPtr hwnd)
			{
				MethodInfo mi=M("PaintEventStart");
				if(mi==null)return null;
				object[] a={m,hwnd,false};
				PaintEventArgs pe=(PaintEventArgs)mi.Invoke(null,a);
				m=(Message)a[0];
				return pe;
			}

			public static void Ende(ref Message m,IntPtr hwnd,PaintEventArgs pe)
			{
				object[] a={m,hwnd,false,pe};
				M("PaintEventEnd").Invoke(null,a);
				m=(Message)a[0];
			}

			// Control.SetBoundsCore unter Umgehung von TextBoxBase, das die Höhe erzwingt.
			public static void Grenzen(Control c,int x,int y,int b,int h,BoundsSpecified s)
			{
				if(grenzen==null)
				{
					Type[] t={typeof(Control),typeof(int),typeof(int),typeof(int),typeof(int),typeof(BoundsSpecified)};
					DynamicMethod d=new DynamicMethod("Grenzen",null,t,typeof(Textfeld),true);
					ILGenerator il=d.GetILGenerator();
					for(short i=0;i<t.Length;i++)il.Emit(OpCodes.Ldarg,i);
					il.Emit(OpCodes.Call,typeof(Control).GetMethod("SetBoundsCore",BindingFlags.NonPublic|BindingFlags.Instance));
					il.Emit(OpCodes.Ret);
					grenzen=(Action<Control,int,int,int,int,BoundsSpecified>)d.CreateDelegate(typeof(Action<Control,int,int,int,int,BoundsSpecified>));
				}
				grenzen(c,x,y,b,h,s);
			}
		}
	}
}
