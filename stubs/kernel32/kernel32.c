/* Stand-in for Windows' kernel32.dll: only GetEnabledXStateFeatures, which the tray's AVXHelper calls.
   On x86-64 it returns XCR0 (the XSAVE state components the OS enabled), read with xgetbv when CPUID
   reports OSXSAVE; otherwise 0. Built as libkernel32.so by kernel32.targets. */
#include <stdint.h>
#if defined(__x86_64__)
#include <cpuid.h>
#endif

uint64_t GetEnabledXStateFeatures(void)
{
#if defined(__x86_64__)
    unsigned int eax, ebx, ecx, edx;
    if (__get_cpuid(1, &eax, &ebx, &ecx, &edx) && (ecx & bit_OSXSAVE))
    {
        uint32_t low, high;
        __asm__ volatile("xgetbv" : "=a"(low), "=d"(high) : "c"(0));
        return ((uint64_t)high << 32) | low;
    }
#endif
    return 0;
}
