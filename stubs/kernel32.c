/* Stand-in for Windows' kernel32.dll: only the export the bindings call, RtlZeroMemory. */
#include <string.h>

void RtlZeroMemory(void *addr, int size)
{
    memset(addr, 0, (size_t)size);
}
