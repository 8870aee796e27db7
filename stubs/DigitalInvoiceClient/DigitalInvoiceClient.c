/*
 * Stand-in for the digital-invoice client's interface DLL (DigitalInvoiceClient.dll: L_IsExist, L_Open, L_Show,
 * L_LoginByCookie), which the client route downloads into AddIns/SDChannel/Third.
 * The client counts as installed when its installer (Setup.cs) has written <config home>/DigitalInvoiceClient/installed
 * (%APPDATA% under Mono: $XDG_CONFIG_HOME or ~/.config). Open needs it installed, Show and LoginByCookie an opened
 * client; the cookie data of a login is kept in login.json there.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static int opened;

static void client_file(const char *name, char *path, size_t size)
{
    const char *config = getenv("XDG_CONFIG_HOME"), *home = getenv("HOME");
    if (config && *config) snprintf(path, size, "%s/DigitalInvoiceClient/%s", config, name);
    else snprintf(path, size, "%s/.config/DigitalInvoiceClient/%s", home ? home : ".", name);
}

int L_IsExist(void)
{
    char path[4096];
    client_file("installed", path, sizeof path);
    return access(path, F_OK) == 0 ? 0 : 1;
}

int L_Open(void)
{
    if (L_IsExist() != 0) return -1;
    opened = 1;
    return 0;
}

int L_Show(const char *param, char *res, int resLen)
{
    (void)param;
    if (!opened) return 1;
    snprintf(res, (size_t)resLen, "{\"code\":0}");
    return 0;
}

int L_LoginByCookie(const char *json, char *res, int resLen)
{
    char path[4096];
    FILE *f;
    if (!opened) return 1;
    if (!json || !*json) return 2;
    client_file("login.json", path, sizeof path);
    f = fopen(path, "w");
    if (!f) return 3;
    fputs(json, f);
    fclose(f);
    snprintf(res, (size_t)resLen, "{\"code\":0}");
    return 0;
}
