/*
 * Stand-in, off Windows, for the platform's WLAN service and its Wi-Fi device as wlanapi.dll
 * gives them: the calls of 048 ElneNia (NativeWiFiAPI.cs), of the setup wizard's engine
 * (ConnectionSetupBL) and of network diagnostics' repair (014, through Jalvonex.Utilities). Built as libwlanapi.so, which Mono loads for DllImport("wlanapi.dll")
 * (and "wlanui.dll") through each assembly's .dll.config.
 *
 * It answers from the file the environment variable WLANAPI_DATA names, read at each call, one
 * line each, tab-separated fields (name=value after the first two):
 *   interface  {guid}  description  radio=on|off  switch=on|off  connected=<ssid>
 *   network    <ssid>  bssid=00:11:22:33:44:55  signal=<0-100>  channel=<n>  frequency=<kHz>
 *              phy=<DOT11_PHY_TYPE>  key=<key>  auth=<authentication>  cipher=<encryption>
 *              pin=<8-digit WPS PIN>  button=pressed
 *              (a network with a PIN supports WPS: its BSS entry carries the WPS element)
 *   profile    <name>  key=<key>  auth=<authentication>  cipher=<encryption>
 * Authentication and encryption are named as in a profile's XML (open, shared, WPA, WPAPSK,
 * WPA2, WPA2PSK, WPA3SAE; none, WEP, TKIP, AES); without them a network or profile with a key is
 * WPA2PSK with AES, one without a key open. Every interface sees every network while its
 * radio and switch are on. Connecting, disconnecting, switching the radio (WlanSetInterface)
 * and saving a profile write the file back, so each program that names the same file sees the
 * result.
 * Names are UTF-8 in the file and UTF-16 in the calls.
 * WlanConnect returns as the attempt starts; the attempt, which first ends the interface's current
 * connection, then ends on a thread of its own with
 * connection_complete when the network is in range and the profile's key, authentication and
 * encryption are the network's, else with connection_attempt_fail. Notifications go to the
 * callbacks registered in this process. Without the setting (or its file) the service is not
 * running (1062). WPS is not here: the platform does it through its Windows Connect Now device
 * (COM; stubs/WCNDeviceObjectLib stands in for it).
 */
#define _GNU_SOURCE /* the recursive mutex initializer */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "../utf16.h"

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_FOUND 1168
#define ERROR_SERVICE_NOT_ACTIVE 1062
#define ERROR_INVALID_STATE 5023
#define ERROR_NOT_ENOUGH_MEMORY 8

/* Reason codes this stand-in reports. */
#define REASON_NETWORK_NOT_AVAILABLE 0x28002
#define REASON_KEY_MISMATCH 0x4801c

enum { ACM_SCAN_COMPLETE = 7, ACM_CONNECTION_START = 9, ACM_CONNECTION_COMPLETE = 10,
       ACM_CONNECTION_ATTEMPT_FAIL = 11, ACM_DISCONNECTING = 20, ACM_DISCONNECTED = 21 };
#define SOURCE_ACM 0x08

typedef uint16_t WCHAR;

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct { uint32_t uSSIDLength; uint8_t ucSSID[32]; } DOT11_SSID;

typedef struct { GUID InterfaceGuid; WCHAR strInterfaceDescription[256]; uint32_t isState; } WLAN_INTERFACE_INFO;

typedef struct
{
    DOT11_SSID dot11Ssid;
    uint32_t dot11BssType;
    uint8_t dot11Bssid[6];
    uint32_t dot11PhyType, uDot11PhyIndex, wlanSignalQuality, ulRxRate, ulTxRate;
} WLAN_ASSOCIATION_ATTRIBUTES;

typedef struct { int32_t bSecurityEnabled, bOneXEnabled; uint32_t dot11AuthAlgorithm, dot11CipherAlgorithm; } WLAN_SECURITY_ATTRIBUTES;

typedef struct
{
    uint32_t isState, wlanConnectionMode;
    WCHAR strProfileName[256];
    WLAN_ASSOCIATION_ATTRIBUTES wlanAssociationAttributes;
    WLAN_SECURITY_ATTRIBUTES wlanSecurityAttributes;
} WLAN_CONNECTION_ATTRIBUTES;

typedef struct
{
    DOT11_SSID dot11Ssid;
    uint32_t uPhyId;
    uint8_t dot11Bssid[6];
    uint32_t dot11BssType, dot11BssPhyType;
    int32_t lRssi;
    uint32_t uLinkQuality;
    uint8_t bInRegDomain;
    uint16_t usBeaconPeriod;
    uint64_t ullTimestamp, ullHostTimestamp;
    uint16_t usCapabilityInformation;
    uint32_t ulChCenterFrequency;
    uint32_t uRateSetLength;
    uint16_t usRateSet[126];
    uint32_t ulIeOffset, ulIeSize;
} WLAN_BSS_ENTRY;

typedef struct
{
    WCHAR strProfileName[256];
    DOT11_SSID dot11Ssid;
    uint32_t dot11BssType, uNumberOfBssids;
    int32_t bNetworkConnectable;
    uint32_t wlanNotConnectableReason, uNumberOfPhyTypes, dot11PhyTypes[8];
    int32_t bMorePhyTypes;
    uint32_t wlanSignalQuality;
    int32_t bSecurityEnabled;
    uint32_t dot11DefaultAuthAlgorithm, dot11DefaultCipherAlgorithm, dwFlags, dwReserved;
} WLAN_AVAILABLE_NETWORK;

typedef struct { WCHAR strProfileName[256]; uint32_t dwFlags; } WLAN_PROFILE_INFO;

typedef struct
{
    uint32_t wlanConnectionMode;
    const WCHAR *strProfile;
    const DOT11_SSID *pDot11Ssid;
    const void *pDesiredBssidList;
    uint32_t dot11BssType, dwFlags;
} WLAN_CONNECTION_PARAMETERS;

typedef struct
{
    uint32_t notificationSource, notificationCode;
    GUID interfaceGuid;
    uint32_t dwDataSize;
    void *pData;
} WLAN_NOTIFICATION_DATA;

typedef struct
{
    uint32_t wlanConnectionMode;
    WCHAR strProfileName[256];
    DOT11_SSID dot11Ssid;
    uint32_t dot11BssType;
    int32_t bSecurityEnabled;
    uint32_t wlanReasonCode, dwFlags;
    WCHAR strProfileXml[1];
} WLAN_CONNECTION_NOTIFICATION_DATA;

typedef void (*NotificationCallback)(WLAN_NOTIFICATION_DATA *data, void *context);

#define MAX_ITEMS 32
#define TEXT_LEN 128

typedef struct { char guid[40]; char description[TEXT_LEN]; int radio, hwSwitch; char connected[33]; } Interface;
typedef struct
{
    char ssid[33], key[64], pin[16], auth[16], cipher[16];
    uint8_t bssid[6];
    int signal, channel, phy, button;
    uint32_t frequency;
} Network;
typedef struct { char name[33], key[64], auth[16], cipher[16]; } Profile;

typedef struct
{
    Interface interfaces[MAX_ITEMS];
    Network networks[MAX_ITEMS];
    Profile profiles[MAX_ITEMS];
    int interfaceCount, networkCount, profileCount;
} Store;

static pthread_mutex_t storeLock = PTHREAD_MUTEX_INITIALIZER;
/* Recursive: a callback may call the service again. */
static pthread_mutex_t registrationLock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static struct { void *handle; uint32_t sources; NotificationCallback callback; void *context; } registrations[16];

static const char *Field(char **fields, int count, const char *name)
{
    size_t length = strlen(name);
    for (int i = 2; i < count; i++)
    {
        if (strncmp(fields[i], name, length) == 0 && fields[i][length] == '=')
        {
            return fields[i] + length + 1;
        }
    }
    return "";
}

static void Copy(char *target, size_t size, const char *text)
{
    snprintf(target, size, "%s", text);
}

/* The authentication and encryption of a line, by default those of the key (see the top). */
static void Security(char **fields, int count, const char *key, char *auth, char *cipher)
{
    const char *value = Field(fields, count, "auth");
    Copy(auth, 16, value[0] != '\0' ? value : key[0] != '\0' ? "WPA2PSK" : "open");
    value = Field(fields, count, "cipher");
    Copy(cipher, 16, value[0] != '\0' ? value : key[0] != '\0' ? "AES" : "none");
}

/* The DOT11_AUTH_ALGORITHM and DOT11_CIPHER_ALGORITHM values of a profile's names. */
static uint32_t AuthAlgorithm(const char *name)
{
    static const char *names[] = { "open", "shared", "WPA", "WPAPSK", "", "WPA2", "WPA2PSK", "", "WPA3SAE" };
    for (uint32_t i = 0; i < 9; i++)
    {
        if (strcmp(names[i], name) == 0)
        {
            return i + 1;
        }
    }
    return 1;
}

static uint32_t CipherAlgorithm(const char *name)
{
    return strcmp(name, "WEP") == 0 ? 0x101 : strcmp(name, "TKIP") == 0 ? 2 : strcmp(name, "AES") == 0 ? 4 : 0;
}

/* Reads the store; 0 when the setting or its file is missing. */
static int Load(Store *store)
{
    const char *path = getenv("WLANAPI_DATA");
    FILE *file = path != NULL ? fopen(path, "r") : NULL;
    char line[1024];
    memset(store, 0, sizeof(*store));
    if (file == NULL)
    {
        return 0;
    }
    while (fgets(line, sizeof(line), file) != NULL)
    {
        char *fields[16];
        int count = 0;
        line[strcspn(line, "\r\n")] = '\0';
        for (char *next = line; next != NULL && count < 16; )
        {
            fields[count++] = next;
            next = strchr(next, '\t');
            if (next != NULL)
            {
                *next++ = '\0';
            }
        }
        if (count < 2)
        {
            continue;
        }
        if (strcmp(fields[0], "interface") == 0 && store->interfaceCount < MAX_ITEMS)
        {
            Interface *item = &store->interfaces[store->interfaceCount++];
            Copy(item->guid, sizeof(item->guid), fields[1]);
            Copy(item->description, sizeof(item->description), count > 2 && strchr(fields[2], '=') == NULL ? fields[2] : "");
            item->radio = strcmp(Field(fields, count, "radio"), "off") != 0;
            item->hwSwitch = strcmp(Field(fields, count, "switch"), "off") != 0;
            Copy(item->connected, sizeof(item->connected), Field(fields, count, "connected"));
        }
        else if (strcmp(fields[0], "network") == 0 && store->networkCount < MAX_ITEMS)
        {
            Network *item = &store->networks[store->networkCount++];
            unsigned int b[6] = { 0 };
            Copy(item->ssid, sizeof(item->ssid), fields[1]);
            Copy(item->key, sizeof(item->key), Field(fields, count, "key"));
            Copy(item->pin, sizeof(item->pin), Field(fields, count, "pin"));
            sscanf(Field(fields, count, "bssid"), "%x:%x:%x:%x:%x:%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]);
            for (int i = 0; i < 6; i++)
            {
                item->bssid[i] = (uint8_t)b[i];
            }
            item->signal = atoi(Field(fields, count, "signal"));
            item->channel = atoi(Field(fields, count, "channel"));
            item->frequency = (uint32_t)strtoul(Field(fields, count, "frequency"), NULL, 10);
            item->phy = atoi(Field(fields, count, "phy"));
            item->button = strcmp(Field(fields, count, "button"), "pressed") == 0;
            Security(fields, count, item->key, item->auth, item->cipher);
        }
        else if (strcmp(fields[0], "profile") == 0 && store->profileCount < MAX_ITEMS)
        {
            Profile *item = &store->profiles[store->profileCount++];
            Copy(item->name, sizeof(item->name), fields[1]);
            Copy(item->key, sizeof(item->key), Field(fields, count, "key"));
            Security(fields, count, item->key, item->auth, item->cipher);
        }
    }
    fclose(file);
    return 1;
}

static void Save(const Store *store)
{
    const char *path = getenv("WLANAPI_DATA");
    FILE *file = path != NULL ? fopen(path, "w") : NULL;
    if (file == NULL)
    {
        return;
    }
    for (int i = 0; i < store->interfaceCount; i++)
    {
        const Interface *item = &store->interfaces[i];
        fprintf(file, "interface\t%s\t%s\tradio=%s\tswitch=%s\tconnected=%s\n", item->guid, item->description,
                item->radio ? "on" : "off", item->hwSwitch ? "on" : "off", item->connected);
    }
    for (int i = 0; i < store->networkCount; i++)
    {
        const Network *item = &store->networks[i];
        const uint8_t *b = item->bssid;
        fprintf(file, "network\t%s\tbssid=%02x:%02x:%02x:%02x:%02x:%02x\tsignal=%d\tchannel=%d\tfrequency=%u\tphy=%d\tkey=%s\tauth=%s\tcipher=%s\tpin=%s%s\n",
                item->ssid, b[0], b[1], b[2], b[3], b[4], b[5], item->signal, item->channel, item->frequency, item->phy,
                item->key, item->auth, item->cipher, item->pin, item->button ? "\tbutton=pressed" : "");
    }
    for (int i = 0; i < store->profileCount; i++)
    {
        const Profile *item = &store->profiles[i];
        fprintf(file, "profile\t%s\tkey=%s\tauth=%s\tcipher=%s\n", item->name, item->key, item->auth, item->cipher);
    }
    fclose(file);
}

static void ParseGuid(const char *text, GUID *guid)
{
    unsigned int d[11] = { 0 };
    sscanf(text, "{%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x}", &d[0], &d[1], &d[2], &d[3], &d[4], &d[5], &d[6], &d[7], &d[8], &d[9], &d[10]);
    guid->data1 = d[0];
    guid->data2 = (uint16_t)d[1];
    guid->data3 = (uint16_t)d[2];
    for (int i = 0; i < 8; i++)
    {
        guid->data4[i] = (uint8_t)d[3 + i];
    }
}

static Interface *FindInterface(Store *store, const GUID *guid)
{
    for (int i = 0; i < store->interfaceCount; i++)
    {
        GUID item;
        ParseGuid(store->interfaces[i].guid, &item);
        if (guid != NULL && memcmp(&item, guid, sizeof(GUID)) == 0)
        {
            return &store->interfaces[i];
        }
    }
    return NULL;
}

static Network *FindNetwork(Store *store, const char *ssid)
{
    for (int i = 0; i < store->networkCount; i++)
    {
        if (strcmp(store->networks[i].ssid, ssid) == 0)
        {
            return &store->networks[i];
        }
    }
    return NULL;
}

static Profile *FindProfile(Store *store, const char *name)
{
    for (int i = 0; i < store->profileCount; i++)
    {
        if (strcmp(store->profiles[i].name, name) == 0)
        {
            return &store->profiles[i];
        }
    }
    return NULL;
}

/* The saved profile of the name, added when there is none; NULL when the store is full. */
static Profile *SavedProfile(Store *store, const char *name)
{
    Profile *profile = FindProfile(store, name);
    if (profile == NULL && store->profileCount < MAX_ITEMS)
    {
        profile = &store->profiles[store->profileCount++];
        Copy(profile->name, sizeof(profile->name), name);
    }
    return profile;
}

/* Reads the store and finds the interface: ERROR_SUCCESS, or the error the call answers. */
static uint32_t LoadInterface(Store *store, const GUID *guid, Interface **item)
{
    if (!Load(store))
    {
        return ERROR_SERVICE_NOT_ACTIVE;
    }
    return (*item = FindInterface(store, guid)) == NULL ? ERROR_NOT_FOUND : ERROR_SUCCESS;
}

static int RadioOn(const Interface *item)
{
    return item->radio && item->hwSwitch;
}

static void FromWide(char *target, size_t size, const WCHAR *text)
{
    size_t length = 0;
    for (size_t i = 0; text != NULL && text[i] != 0; i++)
    {
        length = AppendUtf8(target, length, size, text[i], text[i + 1]);
        i += text[i] >= 0xD800 && text[i] < 0xDC00 && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000;
    }
    target[length] = '\0';
}

static void SetSsid(DOT11_SSID *target, const char *ssid)
{
    target->uSSIDLength = (uint32_t)strlen(ssid);
    memcpy(target->ucSSID, ssid, target->uSSIDLength);
}

static void Notify(const GUID *guid, uint32_t code, const char *ssid, const Network *network, uint32_t reason)
{
    WLAN_CONNECTION_NOTIFICATION_DATA connection;
    WLAN_NOTIFICATION_DATA data;
    memset(&connection, 0, sizeof(connection));
    memset(&data, 0, sizeof(data));
    data.notificationSource = SOURCE_ACM;
    data.notificationCode = code;
    data.interfaceGuid = *guid;
    if (ssid != NULL)
    {
        ToUtf16(ssid, connection.strProfileName);
        SetSsid(&connection.dot11Ssid, ssid);
        connection.dot11BssType = 1;
        connection.bSecurityEnabled = network != NULL && network->key[0] != '\0';
        connection.wlanReasonCode = reason;
        data.dwDataSize = sizeof(connection);
        data.pData = &connection;
    }
    pthread_mutex_lock(&registrationLock);
    for (int i = 0; i < 16; i++)
    {
        if (registrations[i].callback != NULL && (registrations[i].sources & SOURCE_ACM) != 0)
        {
            registrations[i].callback(&data, registrations[i].context);
        }
    }
    pthread_mutex_unlock(&registrationLock);
}

uint32_t WlanOpenHandle(uint32_t clientVersion, void *reserved, uint32_t *negotiatedVersion, void **handle)
{
    Store store;
    if (handle == NULL || negotiatedVersion == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    if (!Load(&store))
    {
        return ERROR_SERVICE_NOT_ACTIVE;
    }
    *negotiatedVersion = clientVersion;
    *handle = malloc(1);
    return ERROR_SUCCESS;
}

uint32_t WlanCloseHandle(void *handle, void *reserved)
{
    pthread_mutex_lock(&registrationLock);
    for (int i = 0; i < 16; i++)
    {
        if (registrations[i].handle == handle)
        {
            registrations[i].callback = NULL;
            registrations[i].handle = NULL;
        }
    }
    pthread_mutex_unlock(&registrationLock);
    free(handle);
    return ERROR_SUCCESS;
}

void WlanFreeMemory(void *memory)
{
    free(memory);
}

uint32_t WlanRegisterNotification(void *handle, uint32_t sources, int32_t ignoreDuplicate, NotificationCallback callback,
                                  void *context, void *reserved, uint32_t *previousSources)
{
    uint32_t result = ERROR_INVALID_PARAMETER;
    pthread_mutex_lock(&registrationLock);
    for (int i = 0; i < 16 && result != ERROR_SUCCESS; i++)
    {
        if (registrations[i].handle == handle || registrations[i].callback == NULL)
        {
            registrations[i].handle = handle;
            registrations[i].sources = sources;
            registrations[i].callback = sources != 0 ? callback : NULL;
            registrations[i].context = context;
            result = ERROR_SUCCESS;
        }
    }
    pthread_mutex_unlock(&registrationLock);
    return result;
}

uint32_t WlanEnumInterfaces(void *handle, void *reserved, void **list)
{
    Store store;
    if (!Load(&store))
    {
        return ERROR_SERVICE_NOT_ACTIVE;
    }
    uint32_t *header = calloc(1, 8 + store.interfaceCount * sizeof(WLAN_INTERFACE_INFO));
    WLAN_INTERFACE_INFO *items = (WLAN_INTERFACE_INFO *)(header + 2);
    header[0] = (uint32_t)store.interfaceCount;
    for (int i = 0; i < store.interfaceCount; i++)
    {
        Interface *item = &store.interfaces[i];
        ParseGuid(item->guid, &items[i].InterfaceGuid);
        ToUtf16(item->description, items[i].strInterfaceDescription);
        /* wlan_interface_state_not_ready 0, connected 1, disconnected 4 */
        items[i].isState = !RadioOn(item) ? 0 : item->connected[0] != '\0' ? 1 : 4;
    }
    *list = header;
    return ERROR_SUCCESS;
}

uint32_t WlanQueryInterface(void *handle, const GUID *guid, uint32_t opcode, void *reserved, uint32_t *size, void **data, uint32_t *valueType)
{
    Store store;
    Interface *item;
    Network *network;
    uint32_t result = LoadInterface(&store, guid, &item);
    if (result != ERROR_SUCCESS)
    {
        return result;
    }
    network = item->connected[0] != '\0' && RadioOn(item) ? FindNetwork(&store, item->connected) : NULL;
    if (valueType != NULL)
    {
        *valueType = 0;
    }
    switch (opcode)
    {
    case 4: /* radio_state: one PHY, software and hardware radio state (1 on, 2 off) */
    {
        uint32_t *state = calloc(1, 4 + 64 * 12);
        state[0] = 1;
        state[2] = item->radio ? 1 : 2;
        state[3] = item->hwSwitch ? 1 : 2;
        *size = 4 + 64 * 12;
        *data = state;
        return ERROR_SUCCESS;
    }
    case 7: /* current_connection */
    {
        if (network == NULL)
        {
            return ERROR_INVALID_STATE;
        }
        WLAN_CONNECTION_ATTRIBUTES *attributes = calloc(1, sizeof(WLAN_CONNECTION_ATTRIBUTES));
        int secured = network->key[0] != '\0';
        attributes->isState = 1;
        ToUtf16(network->ssid, attributes->strProfileName);
        SetSsid(&attributes->wlanAssociationAttributes.dot11Ssid, network->ssid);
        attributes->wlanAssociationAttributes.dot11BssType = 1;
        memcpy(attributes->wlanAssociationAttributes.dot11Bssid, network->bssid, 6);
        attributes->wlanAssociationAttributes.dot11PhyType = (uint32_t)network->phy;
        attributes->wlanAssociationAttributes.wlanSignalQuality = (uint32_t)network->signal;
        attributes->wlanSecurityAttributes.bSecurityEnabled = secured;
        attributes->wlanSecurityAttributes.dot11AuthAlgorithm = AuthAlgorithm(network->auth);
        attributes->wlanSecurityAttributes.dot11CipherAlgorithm = CipherAlgorithm(network->cipher);
        *size = sizeof(WLAN_CONNECTION_ATTRIBUTES);
        *data = attributes;
        return ERROR_SUCCESS;
    }
    case 8: /* channel_number */
    {
        if (network == NULL)
        {
            return ERROR_INVALID_STATE;
        }
        uint32_t *channel = malloc(4);
        *channel = (uint32_t)network->channel;
        *size = 4;
        *data = channel;
        return ERROR_SUCCESS;
    }
    }
    return ERROR_INVALID_PARAMETER;
}

uint32_t WlanGetNetworkBssList(void *handle, const GUID *guid, const DOT11_SSID *ssid, uint32_t bssType, int32_t securityEnabled,
                               void *reserved, void **list)
{
    Store store;
    Interface *item;
    int count = 0;
    uint32_t result = LoadInterface(&store, guid, &item);
    if (result != ERROR_SUCCESS)
    {
        return result;
    }
    /* A WPS-capable network (one with a PIN) carries the WPS information element after the entries. */
    static const uint8_t wpsElement[16] = { 0xdd, 14, 0x00, 0x50, 0xf2, 0x04, 0x10, 0x4a, 0, 1, 0x10, 0x10, 0x44, 0, 1, 2 };
    uint32_t *header = calloc(1, 8 + store.networkCount * (sizeof(WLAN_BSS_ENTRY) + sizeof(wpsElement)));
    WLAN_BSS_ENTRY *entries = (WLAN_BSS_ENTRY *)(header + 2);
    uint8_t *elements = (uint8_t *)(entries + store.networkCount);
    for (int i = 0; RadioOn(item) && i < store.networkCount; i++)
    {
        Network *network = &store.networks[i];
        if (ssid != NULL && (ssid->uSSIDLength != strlen(network->ssid) || memcmp(ssid->ucSSID, network->ssid, ssid->uSSIDLength) != 0))
        {
            continue;
        }
        WLAN_BSS_ENTRY *entry = &entries[count++];
        SetSsid(&entry->dot11Ssid, network->ssid);
        memcpy(entry->dot11Bssid, network->bssid, 6);
        entry->dot11BssType = 1;
        entry->dot11BssPhyType = (uint32_t)network->phy;
        entry->lRssi = network->signal / 2 - 100;
        entry->uLinkQuality = (uint32_t)network->signal;
        entry->bInRegDomain = 1;
        entry->ulChCenterFrequency = network->frequency;
        if (network->pin[0] != '\0')
        {
            memcpy(elements, wpsElement, sizeof(wpsElement));
            entry->ulIeOffset = (uint32_t)(elements - (uint8_t *)entry);
            entry->ulIeSize = sizeof(wpsElement);
            elements += sizeof(wpsElement);
        }
    }
    header[0] = (uint32_t)(elements - (uint8_t *)header);
    header[1] = (uint32_t)count;
    *list = header;
    return ERROR_SUCCESS;
}

uint32_t WlanScan(void *handle, const GUID *guid, const DOT11_SSID *ssid, const void *ie, void *reserved)
{
    Store store;
    Interface *item;
    uint32_t result = LoadInterface(&store, guid, &item);
    if (result != ERROR_SUCCESS)
    {
        return result;
    }
    Notify(guid, ACM_SCAN_COMPLETE, NULL, NULL, 0);
    return ERROR_SUCCESS;
}

uint32_t WlanGetAvailableNetworkList(void *handle, const GUID *guid, uint32_t flags, void *reserved, void **list)
{
    Store store;
    Interface *item;
    int count = 0;
    uint32_t result = LoadInterface(&store, guid, &item);
    if (result != ERROR_SUCCESS)
    {
        return result;
    }
    uint32_t *header = calloc(1, 8 + store.networkCount * sizeof(WLAN_AVAILABLE_NETWORK));
    WLAN_AVAILABLE_NETWORK *entries = (WLAN_AVAILABLE_NETWORK *)(header + 2);
    for (int i = 0; RadioOn(item) && i < store.networkCount; i++)
    {
        Network *network = &store.networks[i];
        WLAN_AVAILABLE_NETWORK *entry = &entries[count++];
        int secured = network->key[0] != '\0';
        if (FindProfile(&store, network->ssid) != NULL)
        {
            ToUtf16(network->ssid, entry->strProfileName);
            entry->dwFlags |= 2; /* WLAN_AVAILABLE_NETWORK_HAS_PROFILE */
        }
        if (strcmp(item->connected, network->ssid) == 0)
        {
            entry->dwFlags |= 1; /* WLAN_AVAILABLE_NETWORK_CONNECTED */
        }
        SetSsid(&entry->dot11Ssid, network->ssid);
        entry->dot11BssType = 1;
        entry->uNumberOfBssids = 1;
        entry->bNetworkConnectable = 1;
        entry->uNumberOfPhyTypes = 1;
        entry->dot11PhyTypes[0] = (uint32_t)network->phy;
        entry->wlanSignalQuality = (uint32_t)network->signal;
        entry->bSecurityEnabled = secured;
        entry->dot11DefaultAuthAlgorithm = AuthAlgorithm(network->auth);
        entry->dot11DefaultCipherAlgorithm = CipherAlgorithm(network->cipher);
    }
    header[0] = (uint32_t)count;
    *list = header;
    return ERROR_SUCCESS;
}

/* Reads the text of <tag>...</tag> of a profile's XML, its character entities decoded; "" when absent. */
static void XmlValue(const char *xml, const char *tag, char *target, size_t size)
{
    static const char *entities[][2] = { { "&amp;", "&" }, { "&lt;", "<" }, { "&gt;", ">" }, { "&quot;", "\"" }, { "&apos;", "'" } };
    char open[64];
    const char *start, *end;
    size_t length = 0;
    snprintf(open, sizeof(open), "<%s>", tag);
    target[0] = '\0';
    if ((start = strstr(xml, open)) == NULL || (end = strchr(start += strlen(open), '<')) == NULL)
    {
        return;
    }
    while (start < end && length + 1 < size)
    {
        size_t i = 0;
        while (i < 5 && strncmp(start, entities[i][0], strlen(entities[i][0])) != 0)
        {
            i++;
        }
        target[length++] = i < 5 ? entities[i][1][0] : *start;
        start += i < 5 ? strlen(entities[i][0]) : 1;
    }
    target[length] = '\0';
}

uint32_t WlanSetProfile(void *handle, const GUID *guid, uint32_t flags, const WCHAR *profileXml, const WCHAR *security,
                        int32_t overwrite, void *reserved, uint32_t *reasonCode)
{
    Store store;
    Profile *profile;
    char xml[4096], name[33];
    pthread_mutex_lock(&storeLock);
    if (!Load(&store))
    {
        pthread_mutex_unlock(&storeLock);
        return ERROR_SERVICE_NOT_ACTIVE;
    }
    FromWide(xml, sizeof(xml), profileXml);
    XmlValue(xml, "name", name, sizeof(name));
    if (name[0] == '\0' || FindInterface(&store, guid) == NULL)
    {
        pthread_mutex_unlock(&storeLock);
        return ERROR_INVALID_PARAMETER;
    }
    if ((profile = SavedProfile(&store, name)) == NULL)
    {
        pthread_mutex_unlock(&storeLock);
        return ERROR_NOT_ENOUGH_MEMORY;
    }
    XmlValue(xml, "keyMaterial", profile->key, sizeof(profile->key));
    XmlValue(xml, "authentication", profile->auth, sizeof(profile->auth));
    XmlValue(xml, "encryption", profile->cipher, sizeof(profile->cipher));
    Save(&store);
    pthread_mutex_unlock(&storeLock);
    *reasonCode = 0;
    return ERROR_SUCCESS;
}

uint32_t WlanDeleteProfile(void *handle, const GUID *guid, const WCHAR *profileName, void *reserved)
{
    Store store;
    Profile *profile;
    char name[33];
    FromWide(name, sizeof(name), profileName);
    pthread_mutex_lock(&storeLock);
    if (!Load(&store) || FindInterface(&store, guid) == NULL || (profile = FindProfile(&store, name)) == NULL)
    {
        pthread_mutex_unlock(&storeLock);
        return ERROR_NOT_FOUND;
    }
    *profile = store.profiles[--store.profileCount];
    Save(&store);
    pthread_mutex_unlock(&storeLock);
    return ERROR_SUCCESS;
}

uint32_t WlanGetProfileList(void *handle, const GUID *guid, void *reserved, void **list)
{
    Store store;
    Interface *item;
    uint32_t result = LoadInterface(&store, guid, &item);
    if (result != ERROR_SUCCESS)
    {
        return result;
    }
    uint32_t *header = calloc(1, 8 + store.profileCount * sizeof(WLAN_PROFILE_INFO));
    WLAN_PROFILE_INFO *items = (WLAN_PROFILE_INFO *)(header + 2);
    header[0] = (uint32_t)store.profileCount;
    for (int i = 0; i < store.profileCount; i++)
    {
        ToUtf16(store.profiles[i].name, items[i].strProfileName);
    }
    *list = header;
    return ERROR_SUCCESS;
}

typedef struct { GUID guid; char name[33]; } Attempt;

/* A connection attempt (see the top): the interface and the network of that name, with its saved profile. */
static void *ConnectProfile(void *argument)
{
    Attempt *attempt = argument;
    const GUID *guid = &attempt->guid;
    const char *name = attempt->name;
    Store store;
    Interface *item;
    Network *network;
    Profile *profile;
    uint32_t reason = 0;
    char previous[33];
    Notify(guid, ACM_CONNECTION_START, name, NULL, 0);
    pthread_mutex_lock(&storeLock);
    if (!Load(&store) || (item = FindInterface(&store, guid)) == NULL)
    {
        pthread_mutex_unlock(&storeLock);
        free(attempt);
        return NULL;
    }
    /* The current connection ends first, whatever becomes of the attempt. */
    Copy(previous, sizeof(previous), item->connected);
    item->connected[0] = '\0';
    network = FindNetwork(&store, name);
    profile = FindProfile(&store, name);
    if (network == NULL || profile == NULL || !RadioOn(item))
    {
        reason = REASON_NETWORK_NOT_AVAILABLE;
    }
    else if (strcmp(network->key, profile->key) != 0 || strcmp(network->auth, profile->auth) != 0 || strcmp(network->cipher, profile->cipher) != 0)
    {
        reason = REASON_KEY_MISMATCH;
    }
    else
    {
        Copy(item->connected, sizeof(item->connected), name);
    }
    Save(&store);
    pthread_mutex_unlock(&storeLock);
    if (previous[0] != '\0')
    {
        Notify(guid, ACM_DISCONNECTED, previous, NULL, 0);
    }
    Notify(guid, reason == 0 ? ACM_CONNECTION_COMPLETE : ACM_CONNECTION_ATTEMPT_FAIL, name, network, reason);
    free(attempt);
    return NULL;
}

/* Profile mode only (wlan_connection_mode_profile, 0), as the engine connects: starts the attempt and returns. */
uint32_t WlanConnect(void *handle, const GUID *guid, const WLAN_CONNECTION_PARAMETERS *parameters, void *reserved)
{
    Store store;
    Attempt *attempt;
    pthread_t thread;
    if (guid == NULL || parameters == NULL || parameters->wlanConnectionMode != 0 || parameters->strProfile == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    if (!Load(&store))
    {
        return ERROR_SERVICE_NOT_ACTIVE;
    }
    if (FindInterface(&store, guid) == NULL)
    {
        return ERROR_NOT_FOUND;
    }
    if ((attempt = malloc(sizeof(Attempt))) == NULL)
    {
        return ERROR_NOT_ENOUGH_MEMORY;
    }
    attempt->guid = *guid;
    FromWide(attempt->name, sizeof(attempt->name), parameters->strProfile);
    if (pthread_create(&thread, NULL, ConnectProfile, attempt) != 0)
    {
        free(attempt);
        return ERROR_NOT_ENOUGH_MEMORY;
    }
    pthread_detach(thread);
    return ERROR_SUCCESS;
}

uint32_t WlanDisconnect(void *handle, const GUID *guid, void *reserved)
{
    Store store;
    Interface *item;
    char ssid[33];
    pthread_mutex_lock(&storeLock);
    if (!Load(&store) || (item = FindInterface(&store, guid)) == NULL)
    {
        pthread_mutex_unlock(&storeLock);
        return ERROR_NOT_FOUND;
    }
    Copy(ssid, sizeof(ssid), item->connected);
    item->connected[0] = '\0';
    Save(&store);
    pthread_mutex_unlock(&storeLock);
    if (ssid[0] != '\0')
    {
        Notify(guid, ACM_DISCONNECTING, ssid, NULL, 0);
        Notify(guid, ACM_DISCONNECTED, ssid, NULL, 0);
    }
    return ERROR_SUCCESS;
}

/*
 * radio_state (4): switches the software radio of the interface's PHY (WLAN_PHY_RADIO_STATE:
 * PHY index, software and hardware state, 1 on, 2 off). The hardware switch is the user's and
 * stays as it is; a radio switched off ends the connection.
 */
uint32_t WlanSetInterface(void *handle, const GUID *guid, uint32_t opcode, uint32_t size, const uint32_t *data, void *reserved)
{
    Store store;
    Interface *item;
    char ssid[33] = "";
    if (opcode != 4 || size < 12 || data == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    pthread_mutex_lock(&storeLock);
    uint32_t result = LoadInterface(&store, guid, &item);
    if (result == ERROR_SUCCESS)
    {
        item->radio = data[1] == 1;
        if (!item->radio)
        {
            Copy(ssid, sizeof(ssid), item->connected);
            item->connected[0] = '\0';
        }
        Save(&store);
    }
    pthread_mutex_unlock(&storeLock);
    if (ssid[0] != '\0')
    {
        Notify(guid, ACM_DISCONNECTED, ssid, NULL, 0);
    }
    return result;
}

/*
 * wlanui.dll's network properties dialog of a saved profile (the export page opens it on its
 * Connection tab, where the profile is copied to a flash drive). No dialog is shown: it answers
 * as a user who closes the dialog, the profile unchanged; ERROR_NOT_FOUND when there is none.
 */
uint32_t WlanUIEditProfile(uint32_t clientVersion, const WCHAR *profileName, const GUID *guid, void *owner, uint32_t startPage,
                           void *reserved, uint32_t *reasonCode)
{
    Store store;
    char name[33];
    FromWide(name, sizeof(name), profileName);
    if (!Load(&store))
    {
        return ERROR_SERVICE_NOT_ACTIVE;
    }
    if (FindInterface(&store, guid) == NULL || FindProfile(&store, name) == NULL)
    {
        return ERROR_NOT_FOUND;
    }
    if (reasonCode != NULL)
    {
        *reasonCode = 0;
    }
    return ERROR_SUCCESS;
}
