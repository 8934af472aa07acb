/* Stand-in for Windows' netapi32.dll (outside code that can't be had on this host), built as
 * libnetapi32.so by the build, for TalteTo's ComputerBrowser: NetServerEnum at level 101 and
 * NetApiBufferFree. The domain list holds this host's domain (its DNS domain, else its NIS
 * domain; none when it has neither). The computers of a domain are the hosts this host knows
 * from /etc/hosts: all of them for this host's domain (or no domain given), else those named
 * <name>.<domain>; a domain with none answers ERROR_NO_BROWSER_SERVERS_FOUND. Strings are UTF-16,
 * as Mono marshals them for CharSet.Unicode. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <netdb.h>

#define NERR_Success 0
#define ERROR_INVALID_LEVEL 124
#define ERROR_NO_BROWSER_SERVERS_FOUND 6118
#define SV_TYPE_DOMAIN_ENUM 0x80000000u
#define MAX_NAMES 256

typedef struct {
    uint32_t platform_id;
    uint16_t *name;
    uint32_t version_major, version_minor, type;
    uint16_t *comment;
} SERVER_INFO_101;

static void host_domain(char *domain, size_t size)
{
    char host[256];
    struct addrinfo hints, *info = NULL;
    domain[0] = '\0';
    if (gethostname(host, sizeof(host)) != 0)
        return;
    memset(&hints, 0, sizeof(hints));
    hints.ai_flags = AI_CANONNAME;
    if (getaddrinfo(host, NULL, &hints, &info) == 0 && info != NULL && info->ai_canonname != NULL
        && strchr(info->ai_canonname, '.') != NULL)
        snprintf(domain, size, "%s", strchr(info->ai_canonname, '.') + 1);
    if (info != NULL)
        freeaddrinfo(info);
    if (domain[0] == '\0' && (getdomainname(domain, size) != 0 || strcmp(domain, "(none)") == 0))
        domain[0] = '\0';
}

/* The names of /etc/hosts in the domain (all of them when all is set), each once. */
static int known_hosts(char names[][256], const char *domain, int all)
{
    char line[1024];
    int count = 0, i;
    FILE *f = fopen("/etc/hosts", "r");
    if (f == NULL)
        return 0;
    while (fgets(line, sizeof(line), f) != NULL && count < MAX_NAMES) {
        char *hash = strchr(line, '#'), *word;
        if (hash != NULL)
            *hash = '\0';
        strtok(line, " \t\r\n"); /* the address */
        while ((word = strtok(NULL, " \t\r\n")) != NULL && count < MAX_NAMES) {
            size_t n = strlen(word), d = strlen(domain);
            if (!all && !(n > d + 1 && word[n - d - 1] == '.' && strcasecmp(word + n - d, domain) == 0))
                continue;
            for (i = 0; i < count && strcasecmp(names[i], word) != 0; i++)
                ;
            if (i == count)
                snprintf(names[count++], 256, "%s", word);
        }
    }
    fclose(f);
    return count;
}

int NetServerEnum(const uint16_t *servername, uint32_t level, void **bufptr, int32_t prefmaxlen,
                  uint32_t *entriesread, uint32_t *totalentries, uint32_t servertype,
                  const uint16_t *domain, void *resume_handle)
{
    static char names[MAX_NAMES][256];
    char own[256], asked[256];
    int count = 0, i, j;
    size_t size;
    char *text;
    SERVER_INFO_101 *info;

    *bufptr = NULL;
    *entriesread = *totalentries = 0;
    if (level != 101)
        return ERROR_INVALID_LEVEL;
    host_domain(own, sizeof(own));
    for (i = 0; domain != NULL && domain[i] != 0 && i < 255; i++)
        asked[i] = (char)domain[i];
    asked[i] = '\0';

    if (servertype == SV_TYPE_DOMAIN_ENUM) {
        if (own[0] != '\0')
            snprintf(names[count++], 256, "%s", own);
    } else {
        count = known_hosts(names, asked, asked[0] == '\0' || strcasecmp(asked, own) == 0);
        if (count == 0)
            return ERROR_NO_BROWSER_SERVERS_FOUND;
    }

    size = count * sizeof(SERVER_INFO_101);
    for (i = 0; i < count; i++)
        size += (strlen(names[i]) + 2) * sizeof(uint16_t);
    info = calloc(1, size > 0 ? size : 1);
    if (info == NULL)
        return 8; /* ERROR_NOT_ENOUGH_MEMORY */
    text = (char *)(info + count);
    for (i = 0; i < count; i++) {
        uint16_t *name = (uint16_t *)text;
        for (j = 0; names[i][j] != '\0'; j++)
            name[j] = (unsigned char)names[i][j];
        name[j] = 0;
        info[i].platform_id = 500; /* PLATFORM_ID_NT */
        info[i].name = name;
        info[i].comment = name + j; /* empty */
        info[i].type = servertype == SV_TYPE_DOMAIN_ENUM ? SV_TYPE_DOMAIN_ENUM : 0;
        text += (j + 2) * sizeof(uint16_t);
    }
    *bufptr = info;
    *entriesread = *totalentries = count;
    return NERR_Success;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return NERR_Success;
}
