/* Stand-in for msvcrt.dll's _aligned_malloc and _aligned_free, which ProfilingContext calls. */
#include <stdlib.h>

void *_aligned_malloc(unsigned int size, unsigned int alignment)
{
    void *p = NULL;
    return posix_memalign(&p, alignment, size) == 0 ? p : NULL;
}

void _aligned_free(void *p)
{
    free(p);
}
