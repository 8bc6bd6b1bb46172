/*
 * Part of the native stand-ins (stubs/shell32, stubs/netapi32, stubs/TaskScheduler): the platform
 * answers text in UTF-16, this machine's text is UTF-8. Included by each stand-in's source.
 */
#include <stddef.h>

/* Appends the UTF-8 text [text, end) to out as UTF-16; returns the new length. */
static size_t AppendUtf16(unsigned short *out, size_t length, const unsigned char *text, const unsigned char *end)
{
    while (text < end)
    {
        unsigned long code = *text++;
        int more = 0;
        if (code >= 0xF0) { code &= 0x07; more = 3; }
        else if (code >= 0xE0) { code &= 0x0F; more = 2; }
        else if (code >= 0xC0) { code &= 0x1F; more = 1; }
        while (more-- > 0 && text < end)
        {
            code = (code << 6) | (*text++ & 0x3F);
        }
        if (code >= 0x10000)
        {
            code -= 0x10000;
            out[length++] = (unsigned short)(0xD800 | (code >> 10));
            out[length++] = (unsigned short)(0xDC00 | (code & 0x3FF));
        }
        else
        {
            out[length++] = (unsigned short)code;
        }
    }
    return length;
}
