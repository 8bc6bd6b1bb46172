/*
 * Stand-in, off Windows, for the user32.dll calls of the parts in the build:
 * RegisterWindowMessage (030 TorleTor's module) and GetSystemMetrics (WelbeLio's IsSupportPen,
 * SM_DIGITIZER only). Built as libuser32.so by 030's build; TorleTor.dll.config and
 * WelbeLio.dll.config map DllImport("user32.dll") to it.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define FIRST_MESSAGE 0xC000
#define MESSAGE_COUNT 0x4000

#define SM_DIGITIZER 94
#define NID_INTEGRATED_PEN 0x01
#define NID_EXTERNAL_PEN 0x02
#define NID_READY 0x80
#define BTN_TOOL_PEN 0x140
#define BUS_USB 0x03
#define BUS_BLUETOOTH 0x05

static char *messages[MESSAGE_COUNT];
static unsigned int message_count;
static pthread_mutex_t messages_lock = PTHREAD_MUTEX_INITIALIZER;

/*
 * The message number of a name, the same for names that differ only in case: a name seen before
 * keeps its number, a new one takes the next of 0xC000-0xFFFF. 0 for no name or a full range.
 */
unsigned int RegisterWindowMessage(const char *name)
{
    unsigned int i, message = 0;
    if (name == NULL || *name == '\0')
    {
        return 0;
    }
    pthread_mutex_lock(&messages_lock);
    for (i = 0; i < message_count && message == 0; i++)
    {
        if (strcasecmp(messages[i], name) == 0)
        {
            message = FIRST_MESSAGE + i;
        }
    }
    if (message == 0 && message_count < MESSAGE_COUNT && (messages[message_count] = strdup(name)) != NULL)
    {
        message = FIRST_MESSAGE + message_count++;
    }
    pthread_mutex_unlock(&messages_lock);
    return message;
}

/* Whether a key bitmap of /proc/bus/input/devices (hex words, the highest first) has the key. */
static int HasKey(const char *bitmap, int key)
{
    const int bits = (int)sizeof(long) * 8;
    char copy[1024], *words[128], *word, *rest;
    int count = 0;
    strncpy(copy, bitmap, sizeof copy - 1);
    copy[sizeof copy - 1] = '\0';
    for (word = strtok_r(copy, " \n", &rest); word != NULL && count < 128; word = strtok_r(NULL, " \n", &rest))
    {
        words[count++] = word;
    }
    return key / bits < count && (strtoul(words[count - 1 - key / bits], NULL, 16) >> (key % bits)) & 1;
}

/*
 * SM_DIGITIZER: the pen digitizers among the system's input devices (those with a pen tool key),
 * external when on USB or Bluetooth, else integrated, with NID_READY when there is one. Other
 * metrics: 0.
 */
int GetSystemMetrics(int index)
{
    FILE *devices;
    char line[1024];
    int bus = 0, pens = 0;
    if (index != SM_DIGITIZER || (devices = fopen("/proc/bus/input/devices", "r")) == NULL)
    {
        return 0;
    }
    while (fgets(line, sizeof line, devices) != NULL)
    {
        if (strncmp(line, "I: Bus=", 7) == 0)
        {
            bus = (int)strtol(line + 7, NULL, 16);
        }
        else if (strncmp(line, "B: KEY=", 7) == 0 && HasKey(line + 7, BTN_TOOL_PEN))
        {
            pens |= (bus == BUS_USB || bus == BUS_BLUETOOTH) ? NID_EXTERNAL_PEN : NID_INTEGRATED_PEN;
        }
    }
    fclose(devices);
    return pens != 0 ? pens | NID_READY : 0;
}
