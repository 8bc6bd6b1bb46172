/*
 * Stand-in, off Windows, for the one Shell32.dll call the product makes: SHGetKnownFolderPath
 * (005 ZalvaTec.KnownPath.KnownPathManager). Built as libShell32.so, which Mono loads for
 * DllImport("Shell32.dll"). It answers the known folders from this machine's environment, as
 * Windows sets the same variables: ProgramFiles, ProgramFiles(x86), ProgramData (else Mono's
 * common application data folder, /usr/share), windir (else SystemRoot) and its System32,
 * USERPROFILE (else HOME) and LOCALAPPDATA (else HOME/.local/share). A folder it cannot answer
 * fails as on Windows, with a non-zero result and no path.
 */
#include <stdlib.h>
#include <string.h>
#include "../utf16.h"

typedef struct
{
    unsigned int data1;
    unsigned short data2, data3;
    unsigned char data4[8];
} GUID;

#define E_FAIL ((int)0x80004005)

static int IsFolder(const GUID *id, unsigned int data1, unsigned short data2, unsigned short data3, const char *data4)
{
    return id->data1 == data1 && id->data2 == data2 && id->data3 == data3 && memcmp(id->data4, data4, 8) == 0;
}

static const char *EnvOr(const char *name, const char *fallback)
{
    const char *value = getenv(name);
    return value != NULL && value[0] != '\0' ? value : fallback;
}

/* The folder as UTF-8 into buffer, or 0 when it is unknown here. */
static int Folder(const GUID *id, char *buffer, size_t size)
{
    const char *value = NULL;
    const char *suffix = "";
    const char *home = getenv("HOME");
    char localAppData[4096];

    if (IsFolder(id, 0x905e63b6, 0xc1bf, 0x494e, "\xb2\x9c\x65\xb7\x32\xd3\xd2\x1a"))
        value = getenv("ProgramFiles");
    else if (IsFolder(id, 0x7C5A40EF, 0xA0FB, 0x4BFC, "\x87\x4A\xC0\xF2\xE0\xB9\xFA\x8E"))
        value = getenv("ProgramFiles(x86)");
    else if (IsFolder(id, 0x62AB5D82, 0xFDC1, 0x4DC3, "\xA9\xDD\x07\x0D\x1D\x49\x5D\x97"))
        value = EnvOr("ProgramData", "/usr/share");
    else if (IsFolder(id, 0xF38BF404, 0x1D43, 0x42F2, "\x93\x05\x67\xDE\x0B\x28\xFC\x23"))
        value = EnvOr("windir", getenv("SystemRoot"));
    else if (IsFolder(id, 0x1AC14E77, 0x02E7, 0x4E5D, "\xB7\x44\x2E\xB1\xAE\x51\x98\xB7"))
    {
        value = EnvOr("windir", getenv("SystemRoot"));
        suffix = "\\System32";
    }
    else if (IsFolder(id, 0x5E6C858F, 0x0E22, 0x4760, "\x9A\xFE\xEA\x33\x17\xB6\x71\x73"))
        value = EnvOr("USERPROFILE", home);
    else if (IsFolder(id, 0xF1B32785, 0x6FBA, 0x4FCF, "\x9D\x55\x7B\x8E\x7F\x15\x70\x91"))
    {
        value = getenv("LOCALAPPDATA");
        if ((value == NULL || value[0] == '\0') && home != NULL)
        {
            strncpy(localAppData, home, sizeof(localAppData) - 20);
            localAppData[sizeof(localAppData) - 20] = '\0';
            strcat(localAppData, "/.local/share");
            value = localAppData;
        }
    }
    if (value == NULL || value[0] == '\0' || strlen(value) + strlen(suffix) >= size)
        return 0;
    strcpy(buffer, value);
    strcat(buffer, suffix);
    return 1;
}

/* The path comes back as UTF-16, allocated with malloc, which Marshal.FreeCoTaskMem frees here. */
int SHGetKnownFolderPath(const GUID *rfid, unsigned int flags, void *token, unsigned short **path)
{
    char folder[4096];

    (void)flags;
    (void)token;
    *path = NULL;
    if (!Folder(rfid, folder, sizeof(folder)))
        return E_FAIL;
    *path = malloc((strlen(folder) + 1) * sizeof(unsigned short));
    if (*path == NULL)
        return E_FAIL;
    ToUtf16(folder, *path);
    return 0;
}
