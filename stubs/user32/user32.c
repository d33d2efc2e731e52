/* Stand-in for Windows' user32.dll: the four calls Native declares, for Mono, which finds this
 * libuser32.so for DllImport("user32.dll") beside the assemblies. SendInput injects each INPUT into
 * the X display through XTest. With USER32_TRACE naming a file, each INPUT is also appended there as
 * one line. The key-state table is this library's own. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>

typedef struct
{
    int32_t dx, dy, mouseData;
    uint32_t dwFlags, time;
    uintptr_t dwExtraInfo;
} MOUSEINPUT;

typedef struct
{
    uint16_t wVk, wScan;
    uint32_t dwFlags, time;
    uintptr_t dwExtraInfo;
} KEYBDINPUT;

typedef struct
{
    uint32_t type;
    union
    {
        MOUSEINPUT mi;
        KEYBDINPUT ki;
    };
} INPUT;

static unsigned char keyState[256];
static Display *display;

/* The X keysym of a Windows virtual key, or NoSymbol. */
static KeySym KeysymOf(unsigned vk)
{
    if ((vk >= '0' && vk <= '9') || vk == ' ')
        return vk;
    if (vk >= 'A' && vk <= 'Z')
        return XK_a + vk - 'A';
    if (vk >= 0x70 && vk <= 0x7B)
        return XK_F1 + vk - 0x70;
    if (vk >= 0x25 && vk <= 0x28)
        return XK_Left + vk - 0x25;
    switch (vk)
    {
    case 0x08: return XK_BackSpace;
    case 0x09: return XK_Tab;
    case 0x0D: return XK_Return;
    case 0x1B: return XK_Escape;
    case 0x21: return XK_Prior;
    case 0x22: return XK_Next;
    case 0x23: return XK_End;
    case 0x24: return XK_Home;
    case 0x2D: return XK_Insert;
    case 0x2E: return XK_Delete;
    case 0x5B: return XK_Super_L;
    case 0x5C: return XK_Super_R;
    case 0xA0: return XK_Shift_L;
    case 0xA1: return XK_Shift_R;
    case 0xA2: return XK_Control_L;
    case 0xA3: return XK_Control_R;
    case 0xA4: return XK_Alt_L;
    case 0xA5: return XK_Alt_R;
    }
    return NoSymbol;
}

static Display *Open(void)
{
    if (!display)
        display = XOpenDisplay(NULL);
    return display;
}

static void Trace(const INPUT *in)
{
    const char *path = getenv("USER32_TRACE");
    FILE *f = path ? fopen(path, "a") : NULL;
    if (!f)
        return;
    if (in->type == 0)
        fprintf(f, "mouse dx=%d dy=%d data=%d flags=0x%x\n", in->mi.dx, in->mi.dy, in->mi.mouseData, in->mi.dwFlags);
    else
        fprintf(f, "key vk=0x%x scan=0x%x flags=0x%x\n", in->ki.wVk, in->ki.wScan, in->ki.dwFlags);
    fclose(f);
}

/* Turns the wheel by mouseData / 120 notches: positive on button up, negative on button down. */
static void Wheel(Display *d, int data, unsigned up, unsigned down)
{
    for (int i = 0; i < abs(data / 120); i++)
    {
        XTestFakeButtonEvent(d, data > 0 ? up : down, True, CurrentTime);
        XTestFakeButtonEvent(d, data > 0 ? up : down, False, CurrentTime);
    }
}

static void Mouse(Display *d, const MOUSEINPUT *mi)
{
    int screen = DefaultScreen(d);
    if (mi->dwFlags & 0x8000)
    {
        XTestFakeMotionEvent(d, screen, (int)((long)mi->dx * DisplayWidth(d, screen) / 65536),
                             (int)((long)mi->dy * DisplayHeight(d, screen) / 65536), CurrentTime);
    }
    else if (mi->dwFlags & 0x0001)
    {
        Window root, child;
        int x, y, winX, winY;
        unsigned mask;
        XQueryPointer(d, DefaultRootWindow(d), &root, &child, &x, &y, &winX, &winY, &mask);
        XTestFakeMotionEvent(d, screen, x + mi->dx, y + mi->dy, CurrentTime);
    }
    static const struct { uint32_t flag; unsigned button; Bool press; } buttons[] = {
        { 0x02, 1, True }, { 0x04, 1, False }, { 0x08, 3, True },
        { 0x10, 3, False }, { 0x20, 2, True }, { 0x40, 2, False } };
    for (int i = 0; i < 6; i++)
        if (mi->dwFlags & buttons[i].flag)
            XTestFakeButtonEvent(d, buttons[i].button, buttons[i].press, CurrentTime);
    if (mi->dwFlags & 0x0800)
        Wheel(d, mi->mouseData, 4, 5);
    if (mi->dwFlags & 0x1000)
        Wheel(d, mi->mouseData, 7, 6);
}

unsigned SendInput(unsigned nInputs, INPUT *pInputs, int cbSize)
{
    Display *d = Open();
    if (cbSize != sizeof(INPUT) || !d)
        return 0;
    for (unsigned i = 0; i < nInputs; i++)
    {
        INPUT *in = &pInputs[i];
        KeyCode code = in->type == 0 ? 0 : XKeysymToKeycode(d, KeysymOf(in->ki.wVk));
        Trace(in);
        if (in->type == 0)
            Mouse(d, &in->mi);
        else if (code)
            XTestFakeKeyEvent(d, code, !(in->ki.dwFlags & 0x0002), CurrentTime);
    }
    XSync(d, False);
    return nInputs;
}

unsigned MapVirtualKey(unsigned uCode, unsigned uMapType)
{
    Display *d = Open();
    KeyCode code = d ? XKeysymToKeycode(d, KeysymOf(uCode)) : 0;
    return code ? code - 8 : 0;
}

int GetKeyboardState(unsigned char *lpKeyState)
{
    memcpy(lpKeyState, keyState, 256);
    return 1;
}

int SetKeyboardState(unsigned char *lpKeyState)
{
    memcpy(keyState, lpKeyState, 256);
    return 1;
}
