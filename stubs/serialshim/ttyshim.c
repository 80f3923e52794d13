// Stand-in for a null-modem serial cable (not served here): an LD_PRELOAD shim that answers the
// modem-line ioctls on a terminal that refuses them (a pseudo-terminal), so Mono's SerialPort can
// open it. Every other call passes through. Build: gcc -shared -fPIC -o ttyshim.so ttyshim.c -ldl
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

// The local output lines (DTR, RTS); a null-modem cable wires RTS back to CTS and DTR to DSR and CD.
static int lines = TIOCM_DTR | TIOCM_RTS;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int rc = real(fd, request, arg);
    if (rc == 0 || errno != ENOTTY
        || (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC))
        return rc;
    int *bits = (int *)arg;
    switch (request)
    {
        case TIOCMGET:
            *bits = lines | (lines & TIOCM_RTS ? TIOCM_CTS : 0) | (lines & TIOCM_DTR ? TIOCM_DSR | TIOCM_CAR : 0);
            return 0;
        case TIOCMSET: lines = *bits & (TIOCM_DTR | TIOCM_RTS); return 0;
        case TIOCMBIS: lines |= *bits & (TIOCM_DTR | TIOCM_RTS); return 0;
        default: lines &= ~(*bits & (TIOCM_DTR | TIOCM_RTS)); return 0;
    }
}
