using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Aufrufe ins Windows-System.
	public static class Nativ
	{
		public struct RECT{public int L,T,R,B;}
		public static class GLYPH{public const char BLANK='\0';}

		[DllImport("user32.dll")]
		static extern uint GetDpiForSystem();
		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(IntPtr hwnd,IntPtr nach,int x,int y,int b,int h,uint flags);
		[DllImport("user32.dll",EntryPoint="SendMessageW")]
		public static extern IntPtr SendMessage(IntPtr hwnd,int nachricht,IntPtr w,IntPtr l);
		[DllImport("dwmapi.dll")]
		static extern int DwmSetWindowAttribute(IntPtr hwnd,int attr,ref int wert,int laenge);

		public static int SystemDpi(){return (int)GetDpiForSystem();}

		// Dunkle Titelleiste (20), Rahmen in der Linienfarbe (34), Titel in der Randfarbe (35);
		// Color.Empty heißt Vorgabe des Systems.
		public static void Titelleiste(IntPtr hwnd,bool dunkel,Color rand,Color linie)
		{
			try
			{
				int d=dunkel?1:0,r=Farbwert(linie),t=Farbwert(rand);
				DwmSetWindowAttribute(hwnd,20,ref d,4);
				DwmSetWindowAttribute(hwnd,34,ref r,4);
				DwmSetWindowAttribute(hwnd,35,ref t,4);
			}
			catch{}
		}

		// COLORREF 0x00BBGGRR; DWMWA_COLOR_DEFAULT ist 0xFFFFFFFF.
		static int Farbwert(Color c){return c.IsEmpty?-1:c.R|c.G<<8|c.B<<16;}
	}
}
