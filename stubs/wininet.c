/* Stand-in for Windows' wininet.dll, built into libwininet.so beside the exe (Mono finds it under that name):
   InternetGetConnectedState answers true when a network interface other than loopback is up and running. */
#include <ifaddrs.h>
#include <net/if.h>

int InternetGetConnectedState(int description, int reserved)
{
    struct ifaddrs *list, *item;
    int connected = 0;
    if (getifaddrs(&list) != 0)
        return 0;
    for (item = list; item; item = item->ifa_next)
        if ((item->ifa_flags & IFF_UP) && (item->ifa_flags & IFF_RUNNING) && !(item->ifa_flags & IFF_LOOPBACK))
            connected = 1;
    freeifaddrs(list);
    return connected;
}
