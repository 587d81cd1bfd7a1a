/* Stand-in for Windows' dwmapi.dll under Mono: Unter X11 gibt es keinen Desktop Window Manager.
 * DwmGetWindowAttribute scheitert (so behält Bildschuss das ganze Fensterrechteck), DwmFlush hat
 * nichts abzuwarten, DwmSetWindowAttribute (Ecken, Titelleiste, Rahmenfarbe) bleibt ohne Wirkung. */
#include <stdint.h>

#define E_FAIL ((int32_t)0x80004005)

int32_t DwmGetWindowAttribute(void *hwnd, int32_t attribut, void *wert, int32_t laenge)
{
	(void)hwnd; (void)attribut; (void)wert; (void)laenge;
	return E_FAIL;
}

int32_t DwmFlush(void)
{
	return 0;
}

int32_t DwmSetWindowAttribute(void *hwnd, int32_t attribut, const void *wert, int32_t laenge)
{
	(void)hwnd; (void)attribut; (void)wert; (void)laenge;
	return 0;
}
