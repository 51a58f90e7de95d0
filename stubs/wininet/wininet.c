/* Stand-in for wininet.dll's two connection calls that the updater (001) makes: it answers from
 * this machine's network interfaces. Built by 001's project into libwininet.so; Mono maps
 * wininet.dll to it through melmenex.uab.dll.config. */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

#define INTERNET_CONNECTION_LAN 0x02
#define ERROR_INTERNET_DISCONNECTED 12163

/* Is a network interface other than the loopback up and running? */
static int connected(void)
{
    struct ifaddrs *list, *entry;
    int found = 0;
    if (getifaddrs(&list) != 0)
        return 0;
    for (entry = list; entry != NULL; entry = entry->ifa_next)
        if ((entry->ifa_flags & IFF_UP) && (entry->ifa_flags & IFF_RUNNING) && !(entry->ifa_flags & IFF_LOOPBACK))
            found = 1;
    freeifaddrs(list);
    return found;
}

int InternetAttemptConnect(int reserved)
{
    (void)reserved;
    return connected() ? 0 : ERROR_INTERNET_DISCONNECTED;
}

int InternetGetConnectedState(int *description, int reserved)
{
    (void)reserved;
    int up = connected();
    if (description != NULL)
        *description = up ? INTERNET_CONNECTION_LAN : 0;
    return up;
}
