/*
 * Stand-in for the product's native TaskScheduler.dll (a Windows Task Scheduler helper), built
 * as libTaskScheduler.so so that Mono resolves DllImport("TaskScheduler.dll") to it.
 * Only the export the code calls is here: GetAllTaskName.
 *
 * The scheduled tasks are kept in a text file, the task store, shared with the schtasks.exe
 * stand-in (stubs/schtasks). Its path is given by the TASK_STORE environment variable; unset,
 * there are no tasks. One task a line, "<task path>|<state>", for example
 * "\Sony Corporation\PELVOVAN Care\VKSvcMonitor|Running" (states: Ready, Running, Disabled).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static unsigned short *lastNames = NULL;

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

/*
 * Returns the names of all tasks in the store (the last part of each task path), separated by
 * commas, as a UTF-16 string; NULL when there is none. The string stays valid until the next call.
 */
unsigned short *GetAllTaskName(void)
{
    const char *storePath = getenv("TASK_STORE");
    FILE *store;
    char line[4096];
    size_t length = 0;
    size_t capacity = 1;

    free(lastNames);
    lastNames = NULL;
    if (storePath == NULL || (store = fopen(storePath, "rb")) == NULL)
    {
        return NULL;
    }

    while (fgets(line, sizeof(line), store) != NULL)
    {
        char *end = strchr(line, '|');
        char *name;
        if (end == NULL)
        {
            continue;
        }
        for (name = end; name > line && name[-1] != '\\'; name--)
        {
        }
        if (name == end)
        {
            continue;
        }
        capacity += (size_t)(end - name) + 1;
        lastNames = realloc(lastNames, capacity * sizeof(unsigned short));
        if (length > 0)
        {
            lastNames[length++] = ',';
        }
        length = AppendUtf16(lastNames, length, (unsigned char *)name, (unsigned char *)end);
    }
    fclose(store);

    if (lastNames != NULL)
    {
        lastNames[length] = 0;
    }
    return lastNames;
}
