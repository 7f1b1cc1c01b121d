/* Stand-in for the three kernel32 calls the programs make, not Windows' library. */
#include <stdint.h>
#include <string.h>
#include <time.h>

void RtlCopyMemory(void *dst, const void *src, uint32_t size) { memcpy(dst, src, size); }

/* Monotonic nanoseconds; the frequency is therefore 1e9 ticks a second. */
int QueryPerformanceCounter(uint64_t *count)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    *count = (uint64_t)now.tv_sec * 1000000000u + (uint64_t)now.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(uint64_t *frequency)
{
    *frequency = 1000000000u;
    return 1;
}
