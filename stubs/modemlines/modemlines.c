/*
 * Stand-in for a serial port's modem-control lines (DTR, RTS, CTS, ...).
 *
 * A pseudo-terminal has no modem-control lines and refuses the ioctls that read or set them,
 * so a serial port library that sets RTS on open fails there. Preloaded with LD_PRELOAD, this
 * library answers TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC from a value it keeps, where the
 * terminal refuses them; every other call goes on to the C library unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int modem_lines = 0;

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...) = 0;
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (!real_ioctl)
	{
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	}
	result = real_ioctl(fd, request, arg);
	if (result == -1 && (errno == ENOTTY || errno == EINVAL))
	{
		switch (request)
		{
		case TIOCMGET:
			*(int *)arg = modem_lines;
			return 0;
		case TIOCMSET:
			modem_lines = *(int *)arg;
			return 0;
		case TIOCMBIS:
			modem_lines |= *(int *)arg;
			return 0;
		case TIOCMBIC:
			modem_lines &= ~*(int *)arg;
			return 0;
		}
	}
	return result;
}
