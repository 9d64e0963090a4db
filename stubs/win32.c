/* Stand-in for the Windows call GetFullPathNameA: a path made absolute against the current
 * directory, as glibc has no such call. */
#include <string.h>
#include <unistd.h>
#include <limits.h>

unsigned int GetFullPathNameA(const char *name, unsigned int size, char *buf, char **filepart)
{
    char full[PATH_MAX];
    size_t n;
    if (name[0] == '/')
        full[0] = 0;
    else if (!getcwd(full, sizeof full - 1))
        return 0;
    else
        strcat(full, "/");
    if (strlen(full) + strlen(name) >= sizeof full)
        return 0;
    strcat(full, name);
    n = strlen(full);
    if (n + 1 > size)
        return (unsigned int)(n + 1);
    memcpy(buf, full, n + 1);
    if (filepart)
        *filepart = strrchr(buf, '/') + 1;
    return (unsigned int)n;
}
