/*
 * Stand-in, off Windows, for the two Netapi32.dll calls the product makes (005 DeployCRMflag):
 * NetUserEnum, level 0 (names only), and NetApiBufferFree. Built as libNetapi32.so, which Mono
 * loads for DllImport("Netapi32.dll") through DeployCRMflag.exe.config. The accounts are this
 * machine's, from its account file (/etc/passwd, or the file NETAPI32_ACCOUNTS names, in the same
 * format); filter 2 (FILTER_NORMAL_ACCOUNT) keeps the normal user accounts, those whose user ID is
 * in the range the system gives them (1000-60000). Each USER_INFO_0 holds a pointer to its name in
 * UTF-16, as on Windows (Mono reads the caller's structure so); the entries and their names come
 * in one buffer that NetApiBufferFree frees.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "../utf16.h"

#define NERR_Success 0
#define ERROR_INVALID_LEVEL 124
#define ERROR_NOT_ENOUGH_MEMORY 8
#define FILTER_NORMAL_ACCOUNT 2
#define MAX_ACCOUNTS 1024

typedef struct
{
    unsigned short *usri0_name;
} USER_INFO_0;

int NetUserEnum(const void *servername, unsigned int level, unsigned int filter, void **bufptr,
    unsigned int prefmaxlen, unsigned int *entriesread, unsigned int *totalentries, unsigned int *resume_handle)
{
    const char *file = getenv("NETAPI32_ACCOUNTS");
    char line[4096];
    char *names[MAX_ACCOUNTS];
    unsigned int count = 0, i;
    size_t size = 0;
    FILE *accounts;
    USER_INFO_0 *entries;
    unsigned short *text;

    *bufptr = NULL;
    *entriesread = *totalentries = 0;
    if (resume_handle != NULL)
        *resume_handle = 0;
    if (level != 0)
        return ERROR_INVALID_LEVEL;
    accounts = fopen(file != NULL && file[0] != '\0' ? file : "/etc/passwd", "r");
    if (accounts == NULL)
        return NERR_Success;
    /* name:password:uid:gid:... */
    while (count < MAX_ACCOUNTS && fgets(line, sizeof(line), accounts) != NULL)
    {
        char *colon = strchr(line, ':');
        char *uidText;
        long uid;
        if (colon == NULL || colon == line)
            continue;
        *colon = '\0';
        uidText = strchr(colon + 1, ':');
        if (uidText == NULL)
            continue;
        uid = strtol(uidText + 1, NULL, 10);
        if ((filter & FILTER_NORMAL_ACCOUNT) && (uid < 1000 || uid > 60000))
            continue;
        names[count] = strdup(line);
        size += strlen(line) + 1;
        count++;
    }
    fclose(accounts);

    entries = malloc(count * sizeof(USER_INFO_0) + (size + 1) * sizeof(unsigned short));
    if (entries == NULL)
    {
        for (i = 0; i < count; i++)
            free(names[i]);
        return ERROR_NOT_ENOUGH_MEMORY;
    }
    text = (unsigned short *)(entries + count);
    for (i = 0; i < count; i++)
    {
        entries[i].usri0_name = text;
        text += ToUtf16(names[i], text);
        free(names[i]);
    }
    *bufptr = entries;
    *entriesread = *totalentries = count;
    return NERR_Success;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return NERR_Success;
}
