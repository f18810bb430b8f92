/*
 * Stand-in for the Windows shlwapi.dll, built by gcc into libshlwapi.so, which Mono loads for
 * DllImport("shlwapi.dll") from beside the assembly or through LD_LIBRARY_PATH.
 * StrCmpLogicalW: natural compare of two UTF-16 strings; runs of digits compare by their numeric
 * value, everything else character by character without regard to case. IsOS: see below.
 */
#include <stdint.h>
#include <wctype.h>

typedef uint16_t WCHAR;

static int is_digit(WCHAR c) { return c >= '0' && c <= '9'; }

static int sign(long v) { return v < 0 ? -1 : (v > 0 ? 1 : 0); }

int StrCmpLogicalW(const WCHAR *a, const WCHAR *b)
{
    if (!a || !b)
        return a == b ? 0 : (a ? 1 : -1);
    while (*a && *b) {
        if (is_digit(*a) && is_digit(*b)) {
            const WCHAR *ea, *eb;
            while (*a == '0' && is_digit(a[1])) a++;
            while (*b == '0' && is_digit(b[1])) b++;
            for (ea = a; is_digit(*ea); ea++) ;
            for (eb = b; is_digit(*eb); eb++) ;
            /* without leading zeros, the longer run is the larger number */
            if (ea - a != eb - b)
                return sign((long)(ea - a) - (long)(eb - b));
            for (; a < ea; a++, b++)
                if (*a != *b)
                    return sign((long)*a - (long)*b);
            continue;
        }
        long ca = (long)towlower((wint_t)*a), cb = (long)towlower((wint_t)*b);
        if (ca != cb)
            return sign(ca - cb);
        a++;
        b++;
    }
    return sign((long)*a - (long)*b);
}

/*
 * IsOS, which Windows exports by ordinal 437 only; the installer imports it as "#437", so that is
 * the symbol's name here. This system is no Windows server or other special edition: every
 * question about the OS kind is answered FALSE.
 */
int IsOS_impl(int os) __asm__("\"#437\"");

int IsOS_impl(int os)
{
    (void)os;
    return 0;
}
