/* Stand-in for a serial device: an LD_PRELOAD library that lets Mono's SerialPort open a pty.
 * A pty refuses TIOCMGET/TIOCMSET with ENOTTY; here it answers as a serial line whose modem
 * lines are all low. Every other call is passed on unchanged. Built and loaded by stubs/serial. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY) {
        if (request == TIOCMGET) {
            *(int *)arg = 0;
            return 0;
        }
        if (request == TIOCMSET)
            return 0;
    }
    return result;
}
