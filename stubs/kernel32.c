/* Stand-in for Windows' kernel32.dll WriteFile, which Linux lacks. The build makes it into kernel32.dll.so
   beside the assemblies, where .NET looks for "kernel32.dll"; hFile is the file descriptor that
   FileStream.Handle gives on Linux. */
#include <stdint.h>
#include <unistd.h>

int WriteFile(intptr_t hFile, const void *buffer, int count, int *written, void *overlapped)
{
    ssize_t n = write((int)hFile, buffer, (size_t)count);
    *written = n < 0 ? 0 : (int)n;
    return n == count;
}
