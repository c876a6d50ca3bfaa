/* Stand-in for Windows' iphlpapi.dll, with only SendARP. Instead of sending an ARP request it
   looks the address up in the kernel's ARP table, /proc/net/arp. Built as libiphlpapi.so beside
   the exe, where Mono finds it for [DllImport("iphlpapi.dll")]. */
#include <stdio.h>
#include <string.h>
#include <stdint.h>
#include <arpa/inet.h>
#include <net/if_arp.h>

#define NO_ERROR 0
#define ERROR_BAD_NET_NAME 67

/* destIp holds the IPv4 address bytes in network order; srcIp is not used. */
int SendARP(int32_t destIp, uint32_t srcIp, unsigned char *macAddr, uint32_t *physicalAddrLen)
{
    char line[256], ip[64], wanted[INET_ADDRSTRLEN];
    unsigned int type, flags, mac[6];
    int result = ERROR_BAD_NET_NAME;
    FILE *arp = fopen("/proc/net/arp", "r");

    if (arp == NULL)
        return result;
    inet_ntop(AF_INET, &destIp, wanted, sizeof wanted);
    fgets(line, sizeof line, arp); /* column headings */
    while (result != NO_ERROR && fgets(line, sizeof line, arp))
    {
        if (sscanf(line, "%63s %x %x %x:%x:%x:%x:%x:%x", ip, &type, &flags,
                   &mac[0], &mac[1], &mac[2], &mac[3], &mac[4], &mac[5]) == 9
            && strcmp(ip, wanted) == 0 && (flags & ATF_COM))
        {
            for (int i = 0; i < 6; i++)
                macAddr[i] = (unsigned char)mac[i];
            *physicalAddrLen = 6;
            result = NO_ERROR;
        }
    }
    fclose(arp);
    return result;
}
