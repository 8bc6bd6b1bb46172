/*
 * Stand-in for the product's native TaskScheduler.dll (a Windows Task Scheduler helper), built
 * as libTaskScheduler.so so that Mono resolves DllImport("TaskScheduler.dll") to it.
 * Only the exports the code calls are here: GetAllTaskName, GetScheduledDefragInformation and
 * GetTaskNextRunTime.
 *
 * The scheduled tasks are kept in a text file, the task store, shared with the schtasks.exe
 * stand-in (stubs/schtasks). Its path is given by the TASK_STORE environment variable; unset,
 * there are no tasks. One task a line, "<task path>|<state>", for example
 * "\<vendor>\PELVOVAN Care\VKSvcMonitor|Running" (states: Ready, Running, Disabled),
 * optionally followed by "|<next run time>" as "YYYY-MM-DD HH:MM:SS" (local time).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "../utf16.h"

static unsigned short *lastNames = NULL;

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

/*
 * Finds the first task of the store whose name (the last part of its path) is taskName; copies
 * its state and next run time (empty when absent) and returns 1, or returns 0.
 */
static int FindTask(const char *taskName, char *state, size_t stateSize, char *nextRun, size_t nextRunSize)
{
    const char *storePath = getenv("TASK_STORE");
    FILE *store;
    char line[4096];
    int found = 0;

    if (storePath == NULL || (store = fopen(storePath, "rb")) == NULL)
    {
        return 0;
    }
    while (!found && fgets(line, sizeof(line), store) != NULL)
    {
        char *end = strchr(line, '|');
        char *name;
        char *time;
        if (end == NULL)
        {
            continue;
        }
        *end = 0;
        name = strrchr(line, '\\');
        name = name == NULL ? line : name + 1;
        if (strcmp(name, taskName) != 0)
        {
            continue;
        }
        end[1 + strcspn(end + 1, "\r\n")] = 0;
        time = strchr(end + 1, '|');
        if (time != NULL)
        {
            *time++ = 0;
        }
        snprintf(state, stateSize, "%s", end + 1);
        snprintf(nextRun, nextRunSize, "%s", time == NULL ? "" : time);
        found = 1;
    }
    fclose(store);
    return found;
}

/*
 * The state of the platform's scheduled defragmentation task (ScheduledDefrag): 1 enabled,
 * 0 disabled, -1 no such task.
 */
int GetScheduledDefragInformation(void)
{
    char state[64];
    char nextRun[64];

    if (!FindTask("ScheduledDefrag", state, sizeof(state), nextRun, sizeof(nextRun)))
    {
        return -1;
    }
    return strcmp(state, "Disabled") == 0 ? 0 : 1;
}

/*
 * The next run time of the product's status check task (VCOneClick) as an OLE automation date
 * (days since 1899-12-30, the time of day as the fraction); -1 when the task or its time is missing.
 */
double GetTaskNextRunTime(void)
{
    char state[64];
    char nextRun[64];
    int year, month, day, hour, minute, second;
    long days;

    if (!FindTask("VCOneClick", state, sizeof(state), nextRun, sizeof(nextRun)) ||
        sscanf(nextRun, "%d-%d-%d %d:%d:%d", &year, &month, &day, &hour, &minute, &second) != 6)
    {
        return -1;
    }
    /* Days from 1970-01-01 of the civil date (proleptic Gregorian), then moved to 1899-12-30. */
    year -= month <= 2;
    days = 365L * year + year / 4 - year / 100 + year / 400 + (153 * (month + (month > 2 ? -3 : 9)) + 2) / 5 + day - 1 - 719468;
    return days + 25569 + (hour * 3600 + minute * 60 + second) / 86400.0;
}
