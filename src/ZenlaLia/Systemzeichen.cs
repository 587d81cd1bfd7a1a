using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace ZenlaLia
{
	// Zeichen aus der Symbolschrift des Systems, wenn eine da ist.
	public static class Systemzeichen
	{
		static readonly string familie=Suche();

		public static bool Da{get{return familie!=null;}}

		static string Suche()
		{
			try
			{
				using(InstalledFontCollection s=new InstalledFontCollection())
					foreach(string n in new string[]{"Segoe Fluent Icons","Segoe MDL2 Assets"})
						foreach(FontFamily f in s.Families)
							if(string.Equals(f.Name,n,StringComparison.OrdinalIgnoreCase))return n;
			}
			catch{}
			return null;
		}

		// Das Zeichen mittig in r, px Bildpunkte groß.
		public static void Male(Graphics g,char zeichen,Rectangle r,Color c,int px)
		{
			if(familie==null)return;
			using(Font f=new Font(familie,px,FontStyle.Regular,GraphicsUnit.Pixel))
				TextRenderer.DrawText(g,zeichen.ToString(),f,r,c,TextFormatFlags.HorizontalCenter
					|TextFormatFlags.VerticalCenter|TextFormatFlags.SingleLine|TextFormatFlags.NoPadding|TextFormatFlags.NoPrefix);
		}
	}
}
