/*
 * Modem-control stand-in for the Torridon hardware's serial link (stubs/ptyioctl); not part of
 * the product. The device stand-in (stubs/device/torridon_device.py) plays a serial module on a
 * pseudo-terminal linked as /dev/ttyUSB<n>. Mono's SerialPort.Open sets DTR/RTS with the
 * TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC ioctls, which a pty refuses, so Open fails. Loaded with
 * LD_PRELOAD=stubs/ptyioctl/libptyioctl.so, this wraps ioctl: when the real call refuses one of
 * those four requests, the modem lines are kept here per descriptor and the call succeeds.
 * Build: stubs/build.sh (gcc -shared -fPIC -O2 -o ptyioctl/libptyioctl.so ptyioctl/ptyioctl.c -ldl).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

#define FDS 1024

/* Carrier, DSR and CTS read as present, as from a cabled device; DTR/RTS are what the host set. */
static int lines[FDS];
static int known[FDS];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int r, *v;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    r = real_ioctl(fd, request, arg);
    if (r == 0 || fd < 0 || fd >= FDS || arg == 0)
        return r;
    if (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC)
        return r;
    if (!known[fd]) {
        lines[fd] = TIOCM_CAR | TIOCM_DSR | TIOCM_CTS;
        known[fd] = 1;
    }
    v = (int *)arg;
    if (request == TIOCMGET)
        *v = lines[fd];
    else if (request == TIOCMSET)
        lines[fd] = *v | TIOCM_CAR | TIOCM_DSR | TIOCM_CTS;
    else if (request == TIOCMBIS)
        lines[fd] |= *v;
    else
        lines[fd] &= ~*v;
    return 0;
}
