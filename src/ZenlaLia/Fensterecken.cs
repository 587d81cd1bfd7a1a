using System;
using System.Runtime.InteropServices;

namespace ZenlaLia
{
	// Runde Außenecken und Rahmenfarbe über die Fensterverwaltung; Systeme ohne diese
	// Attribute bleiben rechteckig.
	internal static class Fensterecken
	{
		[DllImport("dwmapi.dll")]
		static extern int DwmSetWindowAttribute(IntPtr hwnd,int attr,ref int wert,int laenge);

		public static void Runde(IntPtr hwnd,int rahmen)
		{
			try
			{
				int r=2;
				// Attributes 33 and 34 are set through the window manager. Error results are
				// ignored, so systems that lack them keep square corners.
				DwmSetWindowAttribute(hwnd,33,ref r,4);
				DwmSetWindowAttribute(hwnd,34,ref rahmen,4);
			}
			catch{}
		}
	}
}
