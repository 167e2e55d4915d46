/* Stand-in for user32's SendInput, which only Windows has: replays mouse input on the X display
   ($DISPLAY) through XTest. Built as libuser32.so, which Mono finds for "user32.dll". */
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/extensions/XTest.h>

#define INPUT_MOUSE 0
#define MOUSEEVENTF_MOVE 0x0001
#define MOUSEEVENTF_LEFTDOWN 0x0002
#define MOUSEEVENTF_LEFTUP 0x0004
#define MOUSEEVENTF_RIGHTDOWN 0x0008
#define MOUSEEVENTF_RIGHTUP 0x0010

typedef struct {
    int32_t dx, dy;
    uint32_t mouseData, dwFlags, time;
    uintptr_t dwExtraInfo;
} MOUSEINPUT;

typedef struct {
    uint16_t wVk, wScan;
    uint32_t dwFlags, time;
    uintptr_t dwExtraInfo;
} KEYBDINPUT;

typedef struct {
    uint32_t uMsg;
    uint16_t wParamL, wParamH;
} HARDWAREINPUT;

typedef struct {
    uint32_t type;
    union {
        MOUSEINPUT mi;
        KEYBDINPUT ki;
        HARDWAREINPUT hi;
    } u;
} INPUT;

/* Returns how many inputs were replayed; 0 when cbSize is not the size of INPUT, as Windows does. */
unsigned int SendInput(unsigned int nInputs, INPUT *pInputs, int cbSize)
{
    unsigned int replayed = 0;
    Display *display;

    if (cbSize != (int)sizeof(INPUT) || (display = XOpenDisplay(NULL)) == NULL)
        return 0;
    for (unsigned int i = 0; i < nInputs; i++) {
        const MOUSEINPUT *mi = &pInputs[i].u.mi;
        if (pInputs[i].type != INPUT_MOUSE)
            continue;
        if (mi->dwFlags & MOUSEEVENTF_MOVE)
            XTestFakeRelativeMotionEvent(display, mi->dx, mi->dy, CurrentTime);
        if (mi->dwFlags & MOUSEEVENTF_LEFTDOWN)
            XTestFakeButtonEvent(display, 1, True, CurrentTime);
        if (mi->dwFlags & MOUSEEVENTF_LEFTUP)
            XTestFakeButtonEvent(display, 1, False, CurrentTime);
        if (mi->dwFlags & MOUSEEVENTF_RIGHTDOWN)
            XTestFakeButtonEvent(display, 3, True, CurrentTime);
        if (mi->dwFlags & MOUSEEVENTF_RIGHTUP)
            XTestFakeButtonEvent(display, 3, False, CurrentTime);
        replayed++;
    }
    XSync(display, False);
    XCloseDisplay(display);
    return replayed;
}
