/*
 * Stand-in for the two Windows DLL entry points the bootstrapper imports: WinInet's
 * InternetGetConnectedStateEx and WinHTTP's WinHttpGetDefaultProxyConfiguration. Mono maps
 * WinInet.dll and winhttp.dll to this library through the dllmap in Velmetor.Bootstrapper.dll.config.
 */
#include <ifaddrs.h>
#include <net/if.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define INTERNET_CONNECTION_LAN 0x02
#define WINHTTP_ACCESS_TYPE_NO_PROXY 1
#define WINHTTP_ACCESS_TYPE_NAMED_PROXY 3

/* Connected when an interface other than loopback is up; its name goes into the buffer. */
int InternetGetConnectedStateEx(uint32_t *flags, char *name, uint32_t nameLen, uint32_t reserved)
{
	struct ifaddrs *list, *entry;
	int connected = 0;

	*flags = 0;
	if (name != NULL && nameLen > 0)
		name[0] = '\0';
	if (getifaddrs(&list) != 0)
		return 0;
	for (entry = list; entry != NULL; entry = entry->ifa_next)
	{
		if ((entry->ifa_flags & IFF_UP) && !(entry->ifa_flags & IFF_LOOPBACK))
		{
			connected = 1;
			*flags = INTERNET_CONNECTION_LAN;
			if (name != NULL && nameLen > 0)
			{
				strncpy(name, entry->ifa_name, nameLen - 1);
				name[nameLen - 1] = '\0';
			}
			break;
		}
	}
	freeifaddrs(list);
	return connected;
}

/* A UTF-16 copy the caller frees, as WinHTTP hands its strings over. */
static uint16_t *Utf16Copy(const char *text)
{
	size_t length = strlen(text), i;
	uint16_t *copy = malloc((length + 1) * sizeof(uint16_t));

	for (i = 0; i <= length; i++)
		copy[i] = (unsigned char)text[i];
	return copy;
}

struct WinHttpProxyInfo
{
	uint32_t accessType;
	uint16_t *proxy;
	uint16_t *proxyBypass;
};

/* The default proxy is the one http_proxy names, with no_proxy as its bypass list. */
int WinHttpGetDefaultProxyConfiguration(struct WinHttpProxyInfo *info)
{
	const char *proxy = getenv("http_proxy");
	const char *bypass = getenv("no_proxy");

	info->accessType = WINHTTP_ACCESS_TYPE_NO_PROXY;
	info->proxy = NULL;
	info->proxyBypass = NULL;
	if (proxy != NULL && proxy[0] != '\0')
	{
		info->accessType = WINHTTP_ACCESS_TYPE_NAMED_PROXY;
		info->proxy = Utf16Copy(proxy);
		if (bypass != NULL)
			info->proxyBypass = Utf16Copy(bypass);
	}
	return 1;
}
