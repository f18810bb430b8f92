/*
 * Stand-in for the kernel32.dll function the installer calls. Mono maps kernel32.dll onto itself,
 * so this libkernel32.so is loaded with LD_PRELOAD, where Mono finds its symbols. SetDllDirectory
 * keeps the directory the process asked for (an empty string takes the current directory out of
 * the search order) and succeeds. On failure it sets errno to the Windows error code, since Mono
 * keeps errno as the last error that Marshal.GetLastWin32Error returns.
 */
#include <errno.h>
#include <string.h>

#define MAX_PATH 260
#define ERROR_FILENAME_EXCED_RANGE 206

static char dll_directory[MAX_PATH];

int SetDllDirectory(const char *path)
{
    if (path && strlen(path) >= MAX_PATH) {
        errno = ERROR_FILENAME_EXCED_RANGE;
        return 0;
    }
    strcpy(dll_directory, path ? path : "");
    return 1;
}
