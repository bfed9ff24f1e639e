/* Stand-in for a real serial port's modem lines (LD_PRELOAD library).
 * Mono's SerialPort.Open sets and reads the modem lines (DTR, RTS) with ioctl; a
 * pseudo-terminal has none and answers ENOTTY, so Open fails. This library passes every ioctl
 * on and, when one of TIOCMBIS, TIOCMBIC, TIOCMGET or TIOCMSET fails with ENOTTY, answers
 * success instead (TIOCMGET reports no lines set).
 * Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int r;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    r = real_ioctl(fd, request, arg);
    if (r == -1 && errno == ENOTTY &&
        (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMGET || request == TIOCMSET)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return r;
}
