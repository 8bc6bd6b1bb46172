/*
 * Part of the native stand-ins (stubs/shell32, stubs/netapi32, stubs/TaskScheduler, stubs/wlanapi): the platform
 * answers text in UTF-16, this machine's text is UTF-8. Included by each stand-in's source.
 */
#include <stddef.h>
#include <string.h>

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

/* The UTF-8 text as UTF-16 at out; returns the number of units written, with the terminator. */
static size_t ToUtf16(const char *text, unsigned short *out)
{
    size_t length = AppendUtf16(out, 0, (const unsigned char *)text, (const unsigned char *)text + strlen(text));
    out[length++] = 0;
    return length;
}

/*
 * Appends the character of the UTF-16 unit (with the next unit, where the two are a surrogate
 * pair) to out as UTF-8, when it fits before the terminator in size bytes; returns the new length.
 */
static size_t AppendUtf8(char *out, size_t length, size_t size, unsigned long unit, unsigned long next)
{
    static const unsigned char lead[] = { 0, 0, 0xC0, 0xE0, 0xF0 };
    unsigned long code = unit;
    int count = code < 0x80 ? 1 : code < 0x800 ? 2 : 3;
    if (unit >= 0xD800 && unit < 0xDC00 && next >= 0xDC00 && next < 0xE000)
    {
        code = 0x10000 + ((unit - 0xD800) << 10) + (next - 0xDC00);
        count = 4;
    }
    if (length + count >= size)
    {
        return length;
    }
    if (count == 1)
    {
        out[length] = (char)code;
        return length + 1;
    }
    out[length] = (char)(lead[count] | (code >> (6 * (count - 1))));
    for (int i = 1; i < count; i++)
    {
        out[length + i] = (char)(0x80 | ((code >> (6 * (count - 1 - i))) & 0x3F));
    }
    return length + count;
}
