/*
 * Stand-in for the vendor's native BravafenUtils.dll, the library through which the monitoring
 * plug-ins reach the machine's firmware and driver (fan speed, thermal profile, battery data,
 * device events). Built as libBravafenUtils.so; the wrappers (043 SelbeNor.BravafenUtilsWrapper,
 * also called by 030 and 032, and 041 MiriRel.BravafenUtilsWrapper) load it by the path in their
 * registry value "BravafenUtils.dll" and bind its exports by name.
 *
 * What the firmware answers comes from the file named by the BRAVAFENUTILS_DATA environment
 * variable (unset or missing: the machine supports no function). One item a line, numbers in C
 * notation (35, 0x149); '#' starts a comment:
 *   <function number> <subcommand> <byte> ...   a driver call's output bytes; a function listed
 *                                                with any subcommand is supported
 *   machineid <id>                               the machine ID
 *   serial23 <byte> ... (23 bytes)               the battery serial the BIOS gives
 *   space <address> <value>                      an item of the battery's data space
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    unsigned short sizeIn;
    unsigned short sizeOut;
    unsigned short functionNumber;
    unsigned char subcommand;
    unsigned char spicCommand;
    unsigned char isSpicSet;
} SuCDType;

/* Device-event registration: kept, as the firmware would keep it. */
static void *registeredWindow;
static int eventsEnabled;

/*
 * Finds the first line for an item: one whose first word is name, or, with name NULL, a driver
 * call's line for that function number and subcommand (any subcommand when subcommand < 0).
 * Reads up to max numbers after it into values; returns how many, or -1 when no line matches.
 */
static int FindLine(const char *name, long functionNumber, long subcommand, long *values, int max)
{
    const char *path = getenv("BRAVAFENUTILS_DATA");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[1024];
    int found = -1;
    if (!file)
    {
        return -1;
    }
    while (found < 0 && fgets(line, sizeof line, file))
    {
        char *word, *end;
        int count = 0;
        if (strchr(line, '#'))
        {
            *strchr(line, '#') = '\0';
        }
        word = strtok(line, " \t\r\n");
        if (!word || (name ? strcmp(word, name) != 0 : strtol(word, &end, 0) != functionNumber || *end))
        {
            continue;
        }
        if (!name && (!(word = strtok(NULL, " \t\r\n")) || (subcommand >= 0 && strtol(word, NULL, 0) != subcommand)))
        {
            continue;
        }
        while (count < max && (word = strtok(NULL, " \t\r\n")))
        {
            values[count++] = strtol(word, NULL, 0);
        }
        found = count;
    }
    fclose(file);
    return found;
}

void SuInitialize(int initType)
{
}

void SuDetach(void)
{
}

int SuIsSupportedFunction(SuCDType *cd)
{
    long value;
    return FindLine(NULL, cd->functionNumber, -1, &value, 0) >= 0;
}

int SuCallDriver(SuCDType *cd, unsigned char *output)
{
    long values[256];
    int i, count = FindLine(NULL, cd->functionNumber, cd->subcommand, values, 256);
    for (i = 0; i < count && i < cd->sizeOut; i++)
    {
        output[i] = (unsigned char)values[i];
    }
    return count >= 0;
}

int SuGetMachineIDEx(int *machineId)
{
    long value;
    if (FindLine("machineid", 0, -1, &value, 1) != 1)
    {
        return 0;
    }
    *machineId = (int)value;
    return 1;
}

int SuRegWnd(void *window, unsigned int eventClass)
{
    registeredWindow = window;
    return 1;
}

int SuUnRegWnd(void *window)
{
    if (window != registeredWindow)
    {
        return 0;
    }
    registeredWindow = NULL;
    eventsEnabled = 0;
    return 1;
}

int SuEnableSNCXEvents(void)
{
    eventsEnabled = 1;
    return 1;
}

int SuSetEvent(void)
{
    return eventsEnabled;
}

int SuIsSupportBIOSFunction(void)
{
    long serial[23];
    return FindLine("serial23", 0, -1, serial, 23) == 23;
}

int SuGetSerial23(unsigned char *serial)
{
    long values[23];
    int i;
    if (FindLine("serial23", 0, -1, values, 23) != 23)
    {
        return 0;
    }
    for (i = 0; i < 23; i++)
    {
        serial[i] = (unsigned char)values[i];
    }
    return 1;
}

/* Every "space" item, in file order; returns how many (at most max). */
int SuGetBattSpaceData(int *addresses, int *values, int max)
{
    const char *path = getenv("BRAVAFENUTILS_DATA");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[256];
    int count = 0;
    if (!file)
    {
        return 0;
    }
    while (count < max && fgets(line, sizeof line, file))
    {
        long address, value;
        if (sscanf(line, " space %li %li", &address, &value) == 2)
        {
            addresses[count] = (int)address;
            values[count++] = (int)value;
        }
    }
    fclose(file);
    return count;
}
