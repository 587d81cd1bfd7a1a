/* Stand-in for Windows' user32.dll under Mono (X11 backend): GetWindowRect, PrintWindow,
 * SetWindowPos, SendMessageW and GetDpiForSystem, only as far as FileTorravo and ZenlaLia call them.
 * Ein HWND ist hier das X-Fenster, das Mono als Control.Handle ausgibt (das Client-Fenster);
 * Lage, Aufnahme und Stapelordnung gelten seinem obersten Vorfahren unter der Wurzel, so wie
 * GetWindowRect unter Windows das ganze Fenster samt Rahmen meint. Ein HDC ist unter Mono der
 * GpGraphics-Zeiger von libgdiplus (Graphics.GetHdc). */
#include <stdint.h>
#include <stdlib.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

typedef struct { int32_t l, t, r, b; } RECHTECK;

/* Die wenigen Aufrufe aus libgdiplus (Status 0 = Ok). */
int GdipGetDC(void *grafik, void **hdc);
int GdipReleaseDC(void *grafik, void *hdc);
int GdipCreateBitmapFromScan0(int breite, int hoehe, int schritt, int format, uint8_t *pixel, void **bild);
int GdipDrawImageRectI(void *grafik, void *bild, int x, int y, int breite, int hoehe);
int GdipDisposeImage(void *bild);
#define PIXELFORMAT_32BPP_ARGB 0x0026200A

static Display *anzeige;
static int (*fremdeFehler)(Display *, XErrorEvent *);
static int fehler;

/* Fehler auf der eigenen Verbindung nur merken (Xlibs Vorgabe beendet den Prozess);
 * Fehler auf Monos Verbindung gehen an dessen Behandlung weiter. */
static int Fehlerbehandlung(Display *d, XErrorEvent *e)
{
	if (d == anzeige) { fehler = 1; return 0; }
	return fremdeFehler ? fremdeFehler(d, e) : 0;
}

static Display *Anzeige(void)
{
	if (!anzeige && (anzeige = XOpenDisplay(NULL)))
		fremdeFehler = XSetErrorHandler(Fehlerbehandlung);
	fehler = 0;
	return anzeige;
}

/* Oberstes Fenster unter der Wurzel, zu dem w gehört; 0, wenn w nicht (mehr) besteht. */
static Window Oberfenster(Window w)
{
	Window wurzel, eltern, *kinder;
	unsigned int n;
	for (;;)
	{
		if (!XQueryTree(anzeige, w, &wurzel, &eltern, &kinder, &n) || fehler) return 0;
		if (kinder) XFree(kinder);
		if (eltern == wurzel || !eltern) return w;
		w = eltern;
	}
}

/* Lage des obersten Fensters in Bildschirmkoordinaten. */
static int Lage(void *hwnd, Window *w, XWindowAttributes *a, int *x, int *y)
{
	Window kind;
	if (!Anzeige() || !(*w = Oberfenster((Window)(uintptr_t)hwnd))) return 0;
	if (!XGetWindowAttributes(anzeige, *w, a) || fehler) return 0;
	XTranslateCoordinates(anzeige, *w, a->root, 0, 0, x, y, &kind);
	XSync(anzeige, False);
	return !fehler;
}

int GetWindowRect(void *hwnd, RECHTECK *r)
{
	Window w;
	XWindowAttributes a;
	int x, y;
	if (!r || !Lage(hwnd, &w, &a, &x, &y)) return 0;
	r->l = x; r->t = y; r->r = x + a.width; r->b = y + a.height;
	return 1;
}

/* Kopiert den Fensterinhalt aus dem X-Server in die Graphics hinter hdc, links oben an (0,0).
 * Nur der auf dem Bildschirm liegende Teil ist lesbar (sonst BadMatch); der Rest bleibt, wie er ist. */
int PrintWindow(void *hwnd, void *hdc, unsigned int flags)
{
	Window w;
	XWindowAttributes a;
	int x, y, ok = 0;
	(void)flags;
	if (!hdc || !Lage(hwnd, &w, &a, &x, &y) || a.map_state != IsViewable) return 0;
	int sx = x < 0 ? -x : 0, sy = y < 0 ? -y : 0;
	int b = a.width - sx, h = a.height - sy;
	int wb = WidthOfScreen(a.screen), wh = HeightOfScreen(a.screen);
	if (x + a.width > wb) b -= x + a.width - wb;
	if (y + a.height > wh) h -= y + a.height - wh;
	if (b <= 0 || h <= 0) return 0;

	XImage *abbild = XGetImage(anzeige, w, sx, sy, b, h, AllPlanes, ZPixmap);
	XSync(anzeige, False);
	if (!abbild || fehler) { if (abbild) XDestroyImage(abbild); return 0; }

	/* In 32 bpp ARGB umsetzen (im Speicher B,G,R,A), Farbanteile nach den Masken des Visuals. */
	uint32_t *pixel = malloc((size_t)b * h * 4);
	if (pixel)
	{
		unsigned long m[3] = { abbild->red_mask, abbild->green_mask, abbild->blue_mask };
		int schieb[3], breite[3];
		for (int k = 0; k < 3; k++)
		{
			unsigned long v = m[k];
			schieb[k] = 0; breite[k] = 0;
			while (v && !(v & 1)) { v >>= 1; schieb[k]++; }
			while (v & 1) { v >>= 1; breite[k]++; }
		}
		for (int j = 0; j < h; j++)
			for (int i = 0; i < b; i++)
			{
				unsigned long p = XGetPixel(abbild, i, j);
				uint32_t wert = 0xff000000u;
				for (int k = 0; k < 3; k++)
				{
					unsigned long c = breite[k] ? (p & m[k]) >> schieb[k] : 0;
					if (breite[k] && breite[k] < 8) c = c * 255 / ((1ul << breite[k]) - 1);
					else if (breite[k] > 8) c >>= breite[k] - 8;
					wert |= (uint32_t)c << (16 - 8 * k);
				}
				pixel[(size_t)j * b + i] = wert;
			}

		/* Graphics.GetHdc hält die Graphics besetzt: kurz freigeben, zeichnen, wieder besetzen,
		 * damit Graphics.ReleaseHdc des Aufrufers passt. */
		void *grafik = hdc, *bild = NULL, *wieder = NULL;
		if (GdipReleaseDC(grafik, hdc) == 0)
		{
			if (GdipCreateBitmapFromScan0(b, h, b * 4, PIXELFORMAT_32BPP_ARGB, (uint8_t *)pixel, &bild) == 0)
			{
				ok = GdipDrawImageRectI(grafik, bild, sx, sy, b, h) == 0;
				GdipDisposeImage(bild);
			}
			GdipGetDC(grafik, &wieder);
		}
		free(pixel);
	}
	XDestroyImage(abbild);
	return ok;
}

/* Nur die Stapelordnung: HWND_BOTTOM (1) senkt das Fenster; Lage und Größe bleiben
 * (der Aufrufer setzt SWP_NOMOVE|SWP_NOSIZE|SWP_NOACTIVATE). */
int SetWindowPos(void *hwnd, void *nach, int x, int y, int b, int h, unsigned int flags)
{
	Window w;
	(void)x; (void)y; (void)b; (void)h; (void)flags;
	if (!Anzeige() || !(w = Oberfenster((Window)(uintptr_t)hwnd))) return 0;
	if ((uintptr_t)nach == 1) XLowerWindow(anzeige, w);
	XSync(anzeige, False);
	return !fehler;
}

/* Kein natives Eingabefeld unter Mono: keine Nachricht hat eine Wirkung. */
intptr_t SendMessageW(void *hwnd, int nachricht, intptr_t w, intptr_t l)
{
	(void)hwnd; (void)nachricht; (void)w; (void)l;
	return 0;
}

unsigned int GetDpiForSystem(void)
{
	return 96;
}
