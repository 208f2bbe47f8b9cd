/* Stand-in for the Win32 calls the engine makes through DllImport (kernel32, gdi32), for Mono on Linux.
 * IxtaLia.dll.config maps the DLL names to this library. */
#include <time.h>

/* kernel32: the counter is the monotonic clock in nanoseconds, so the frequency is 10^9 ticks a second. */
int QueryPerformanceCounter(long long *pnCount)
{
    struct timespec oNow;
    if (clock_gettime(CLOCK_MONOTONIC, &oNow) != 0)
    {
        return 0;
    }
    *pnCount = (long long)oNow.tv_sec * 1000000000LL + oNow.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(long long *pnFrequency)
{
    *pnFrequency = 1000000000LL;
    return 1;
}

/* gdi32: only LOGPIXELSY (90) is asked for; the screen counts as 96 dots an inch. */
int GetDeviceCaps(void *hDC, int nIndex)
{
    return (nIndex == 90) ? 96 : 0;
}
