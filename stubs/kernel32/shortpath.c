/* Stand-in for kernel32.dll's GetShortPathName, which Mono does not have; Mkv2mp4.dll.config
 * maps the call here. Linux keeps no 8.3 names, so the short path is the path as given, which
 * is also what Windows returns where short names are off. Like Windows, it returns the length
 * copied, or the size needed (with the terminating zero) when the buffer is too small. */
#include <string.h>

int GetShortPathName(const char *path, char *shortPath, int shortPathLength)
{
    int length = (int)strlen(path);
    if (shortPath == NULL || length >= shortPathLength)
        return length + 1;
    memcpy(shortPath, path, length + 1);
    return length;
}
