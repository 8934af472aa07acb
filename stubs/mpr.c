/* Stand-in for Windows' mpr.dll (outside code that can't be had on this host), built as
 * libmpr.so by the build. It keeps the drive mappings made in its own process: a mapped letter
 * resolves to its share, any other path answers ERROR_NOT_CONNECTED. Strings are 8-bit, as Mono
 * marshals them here. */
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

#define NO_ERROR 0
#define ERROR_MORE_DATA 234
#define ERROR_BAD_DEVICE 1200
#define ERROR_ALREADY_ASSIGNED 85
#define ERROR_NOT_CONNECTED 2250
#define REMOTE_NAME_INFO_LEVEL 2

typedef struct {
    int dwScope, dwType, dwDisplayType, dwUsage;
    char *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCE;

typedef struct {
    char *lpUniversalName, *lpConnectionName, *lpRemainingPath;
} REMOTE_NAME_INFO;

static char *shares[26];

static int letter_index(const char *name)
{
    if (name == NULL || !isalpha((unsigned char)name[0]) || name[1] != ':')
        return -1;
    return toupper((unsigned char)name[0]) - 'A';
}

int WNetAddConnection2(NETRESOURCE *resource, const char *password, const char *username, int flags)
{
    int i = letter_index(resource->lpLocalName);
    if (i < 0 || resource->lpRemoteName == NULL)
        return ERROR_BAD_DEVICE;
    if (shares[i] != NULL)
        return ERROR_ALREADY_ASSIGNED;
    shares[i] = strdup(resource->lpRemoteName);
    return NO_ERROR;
}

int WNetCancelConnection2(const char *name, int flags, int force)
{
    int i = letter_index(name);
    if (i < 0 || shares[i] == NULL)
        return ERROR_NOT_CONNECTED;
    free(shares[i]);
    shares[i] = NULL;
    return NO_ERROR;
}

/* Fills a REMOTE_NAME_INFO followed by its strings; a buffer too small for them gets
 * ERROR_MORE_DATA and the size needed. */
int WNetGetUniversalName(const char *path, int level, void *buffer, int *size)
{
    int i = letter_index(path);
    if (i < 0 || shares[i] == NULL || level != REMOTE_NAME_INFO_LEVEL)
        return ERROR_NOT_CONNECTED;
    const char *rest = path + 2;
    size_t share_len = strlen(shares[i]), rest_len = strlen(rest);
    int needed = (int)(sizeof(REMOTE_NAME_INFO) + 2 * share_len + rest_len + 4);
    if (*size < needed) {
        *size = needed;
        return ERROR_MORE_DATA;
    }
    REMOTE_NAME_INFO *info = buffer;
    char *p = (char *)(info + 1);
    info->lpUniversalName = p;
    memcpy(p, shares[i], share_len);
    memcpy(p + share_len, rest, rest_len + 1);
    p += share_len + rest_len + 1;
    info->lpConnectionName = p;
    memcpy(p, shares[i], share_len + 1);
    p += share_len + 1;
    info->lpRemainingPath = p;
    memcpy(p, rest, rest_len + 1);
    return NO_ERROR;
}
