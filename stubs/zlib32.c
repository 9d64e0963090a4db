/* Stand-in for zlib's compress and uncompress as the program declares them: 32-bit lengths.
 * zlib's own lengths are 64-bit on Linux; this hands on to the system zlib. */
#include <zlib.h>

int compress32(unsigned char *dest, unsigned int *destLen, const unsigned char *src, unsigned int srcLen)
{
    uLongf len = *destLen;
    int r = compress(dest, &len, src, srcLen);
    *destLen = (unsigned int)len;
    return r;
}

int uncompress32(unsigned char *dest, unsigned int *destLen, const unsigned char *src, unsigned int srcLen)
{
    uLongf len = *destLen;
    int r = uncompress(dest, &len, src, srcLen);
    *destLen = (unsigned int)len;
    return r;
}
