/*
 * Stand-in for the vendor's UkeyChannel.dll (CH_UKey_OperateDisk), the tax UKey device.
 * Each <business id="..."> request is answered in the reply shape GALDALIA.UDiskChannelAppDomain.Plugin uses (<tyxx><returncode>/<returnmsg>),
 * the registration code of business 11001 is remembered, and every request (process id, business id, code) is
 * appended to UkeyChannel.log beside this library. A request without a business id, or an empty registration code, is refused.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

static char reg_code[512];

/* Text between open and close in xml, trimmed, into out; 0 when absent. */
static int element(const char *xml, const char *open, const char *close, char *out, size_t size)
{
    const char *start = strstr(xml, open), *end;
    if (!start) return 0;
    start += strlen(open);
    end = strstr(start, close);
    if (!end) return 0;
    while (start < end && (*start == ' ' || *start == '\t' || *start == '\r' || *start == '\n')) start++;
    while (end > start && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n')) end--;
    size_t n = (size_t)(end - start) < size - 1 ? (size_t)(end - start) : size - 1;
    memcpy(out, start, n);
    out[n] = 0;
    return 1;
}

static void record(const char *id)
{
    Dl_info info;
    char path[4096] = "UkeyChannel.log";
    if (dladdr((void *)record, &info) && info.dli_fname) {
        snprintf(path, sizeof path, "%s", info.dli_fname);
        char *slash = strrchr(path, '/');
        if (slash) snprintf(slash + 1, sizeof path - (size_t)(slash + 1 - path), "UkeyChannel.log");
    }
    FILE *f = fopen(path, "a");
    if (f) {
        fprintf(f, "%d\t%s\t%s\n", (int)getpid(), id, reg_code);
        fclose(f);
    }
}

void CH_UKey_OperateDisk(const char *inXml, unsigned char *outXml)
{
    char id[64] = "", code[512] = "";
    int rc = 0;
    const char *msg = "成功";
    if (!element(inXml, "id=\"", "\"", id, sizeof id) || !*id) {
        rc = 1;
        msg = "业务编号缺失";
    } else if (strcmp(id, "11001") == 0) {
        element(inXml, "<zcmxx>", "</zcmxx>", code, sizeof code);
        if (*code) {
            snprintf(reg_code, sizeof reg_code, "%s", code);
            msg = "注册码导入成功";
        } else {
            rc = 1;
            msg = "注册码为空";
        }
    } else if (!*reg_code) {
        rc = 2;
        msg = "注册码未导入";
    }
    record(*id ? id : "-");
    sprintf((char *)outXml, "<?xml version=\"1.0\" encoding=\"gbk\"?>\n<business id=\"%s\">\n<body>\n<tyxx>\n"
            "<returncode>%d</returncode><returnmsg>%s</returnmsg><zcm>%s</zcm>\n</tyxx>\n</body>\n</business>\n",
            id, rc, msg, reg_code);
}
