/* Stand-in for wtsapi32, which only Windows has: the remote client of the current session is its
   SSH client, the first field of SSH_CLIENT. Built as libwtsapi32.so, which Mono finds for
   "wtsapi32.dll". */
#include <arpa/inet.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define WTS_CURRENT_SESSION (-1)
#define WTSClientAddress 14

typedef struct {
    uint32_t AddressFamily;
    unsigned char Address[20];
} WTS_CLIENT_ADDRESS;

/* Gives an IPv4 client address for WTSClientAddress of the current session, in a buffer that
   WTSFreeMemory frees; FALSE (0) for anything else or without an SSH client. */
int WTSQuerySessionInformation(void *hServer, int sessionId, int infoClass, void **ppBuffer, uint32_t *pBytesReturned)
{
    const char *client = getenv("SSH_CLIENT");
    char host[INET_ADDRSTRLEN];
    size_t length;
    struct in_addr address;
    WTS_CLIENT_ADDRESS *result;

    (void)hServer;
    if (infoClass != WTSClientAddress || sessionId != WTS_CURRENT_SESSION || client == NULL)
        return 0;
    length = strcspn(client, " ");
    if (length >= sizeof host)
        return 0;
    memcpy(host, client, length);
    host[length] = '\0';
    if (inet_pton(AF_INET, host, &address) != 1 || (result = calloc(1, sizeof *result)) == NULL)
        return 0;
    result->AddressFamily = AF_INET;
    memcpy(result->Address + 2, &address, 4);
    *ppBuffer = result;
    *pBytesReturned = sizeof *result;
    return 1;
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}
