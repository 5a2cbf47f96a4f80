/* Stand-in for the Windows system library wininet.dll, which these machines lack.
 * It holds the one function the library calls (Util.ProbarConexionInternet):
 * InternetGetConnectedState, answered from the machine's network interfaces. */
#include <stddef.h>
#include <ifaddrs.h>
#include <net/if.h>

#define INTERNET_CONNECTION_LAN 0x02
#define INTERNET_CONNECTION_OFFLINE 0x20

int InternetGetConnectedState(int *flags, int reserved)
{
    struct ifaddrs *list, *ifa;
    int connected = 0;
    (void)reserved;
    if (getifaddrs(&list) == 0) {
        for (ifa = list; ifa != NULL; ifa = ifa->ifa_next)
            if ((ifa->ifa_flags & IFF_UP) && (ifa->ifa_flags & IFF_RUNNING) && !(ifa->ifa_flags & IFF_LOOPBACK))
                connected = 1;
        freeifaddrs(list);
    }
    *flags = connected ? INTERNET_CONNECTION_LAN : INTERNET_CONNECTION_OFFLINE;
    return connected;
}
