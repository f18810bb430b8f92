/*
 * Stand-in shim, loaded with LD_PRELOAD: uname() answers as the system does, but with release
 * "10.0", so that Mono's Environment.OSVersion reports the Windows version 10.0 the installer
 * supports.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <string.h>
#include <sys/utsname.h>

int uname(struct utsname *buf)
{
    int (*real_uname)(struct utsname *) = (int (*)(struct utsname *))dlsym(RTLD_NEXT, "uname");
    int result = real_uname(buf);
    if (result == 0)
        strcpy(buf->release, "10.0");
    return result;
}
