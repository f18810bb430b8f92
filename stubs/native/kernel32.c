/*
 * Stand-in for the two functions of the Windows kernel32.dll that the installer calls. Mono maps
 * kernel32.dll onto itself, so this libkernel32.so is loaded with LD_PRELOAD, where Mono finds its
 * symbols. SetDllDirectory keeps the directory the process asked for (an empty string takes the
 * current directory out of the search order) and succeeds; GetLastError gives the calling
 * thread's last error, which a successful call sets to 0.
 */
#include <stdint.h>
#include <string.h>

#define MAX_PATH 260
#define ERROR_FILENAME_EXCED_RANGE 206

static __thread uint32_t last_error;
static char dll_directory[MAX_PATH];

int SetDllDirectory(const char *path)
{
    if (path && strlen(path) >= MAX_PATH) {
        last_error = ERROR_FILENAME_EXCED_RANGE;
        return 0;
    }
    strcpy(dll_directory, path ? path : "");
    last_error = 0;
    return 1;
}

uint32_t GetLastError(void)
{
    return last_error;
}
