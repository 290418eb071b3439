/*
 * Stand-in for Windows' user32.dll, so that EasyHelpString runs under Mono on Linux.
 * It holds only the five functions that Native in src/HelpString.cs imports.
 * GetAsyncKeyState does the real work against the X server; the others are plain stand-ins,
 * since Mono's Windows Forms moves and activates its windows itself.
 * Built to libuser32.so beside the program: gcc -shared -fPIC -o libuser32.so user32.c -lX11
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>

#define VK_SHIFT 0x10

static Display *display;

static int key_down(const char keys[32], KeySym sym)
{
	KeyCode code = XKeysymToKeycode(display, sym);
	return code != 0 && (keys[code / 8] & (1 << (code % 8))) != 0;
}

/* 0x8000 while a Shift key is down, 0 otherwise; only VK_SHIFT is asked for. */
short GetAsyncKeyState(int vKey)
{
	char keys[32];
	if (vKey != VK_SHIFT)
		return 0;
	if (display == NULL && (display = XOpenDisplay(NULL)) == NULL)
		return 0;
	XQueryKeymap(display, keys);
	return (key_down(keys, XK_Shift_L) || key_down(keys, XK_Shift_R)) ? (short)0x8000 : 0;
}

int ReleaseCapture(void)
{
	return 1;
}

int SendMessage(void *hwnd, int wMsg, int wParam, int lParam)
{
	return 0;
}

int EnableWindow(int hwnd, int fEnable)
{
	return 0;
}

int SetForegroundWindow(int hwnd)
{
	return 1;
}
