/* Stand-in for coredll.dll, the system library of the controller's operating system, which
   this machine lacks. It simulates GetModuleFileName for the running executable only. */
#include <unistd.h>

unsigned int GetModuleFileName(void *hModule, char *lpFileName, int nSize)
{
    ssize_t len;

    if (hModule != NULL || lpFileName == NULL || nSize <= 0)
        return 0;
    len = readlink("/proc/self/exe", lpFileName, nSize);
    if (len < 0 || len >= nSize)
        return 0;
    lpFileName[len] = '\0';
    return (unsigned int)len;
}
