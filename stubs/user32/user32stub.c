/*
 * user32 stand-in for Mono on Linux (stubs/user32).
 * Mono has no LockWindowUpdate, GetScrollPos, SetScrollPos or PostMessageA, so the Script Viewers
 * (TorridonTerminal, TestMonkey) stop with EntryPointNotFoundException. Each program's .exe.config
 * maps only these entry points of user32.dll to this library with <dllentry>, so SendMessage and
 * the rest still go to Mono's own. Build: stubs/build.sh -> libuser32stub.so.
 * Scroll positions are kept per window and bar, so GetScrollPos returns what SetScrollPos stored;
 * redraw locking and posted messages have nothing to act on here and report success.
 */
#include <stdint.h>

#define SLOTS 64

/* Window handles are keyed on their low 32 bits: GetScrollPos is declared with an int handle. */
static struct { uint32_t hwnd; int bar; int pos; } scroll[SLOTS];

static int slot(uint32_t hwnd, int bar)
{
    int i, free = -1;
    for (i = 0; i < SLOTS; i++) {
        if (scroll[i].hwnd == hwnd && scroll[i].bar == bar) return i;
        if (free < 0 && scroll[i].hwnd == 0) free = i;
    }
    if (free < 0) free = (int)(hwnd % SLOTS);
    scroll[free].hwnd = hwnd; scroll[free].bar = bar; scroll[free].pos = 0;
    return free;
}

int LockWindowUpdate(intptr_t hwnd) { (void)hwnd; return 1; }

int GetScrollPos(int hwnd, int bar) { return scroll[slot((uint32_t)hwnd, bar)].pos; }

int SetScrollPos(intptr_t hwnd, int bar, int pos, int redraw)
{
    int i = slot((uint32_t)hwnd, bar), old = scroll[i].pos;
    (void)redraw;
    scroll[i].pos = pos;
    return old;
}

int PostMessageA(intptr_t hwnd, unsigned msg, intptr_t wparam, intptr_t lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 1;
}
