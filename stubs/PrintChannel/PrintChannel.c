/*
 * Stand-in for the vendor's print component PrintChannel.dll (CH_PostAndRecvExW), the print device.
 * It prints nothing: each job (type, app, XML) is appended to PrintChannel.log beside this library,
 * and the reply XML is built from the request. Strings arrive as UTF-16; the reply is written as UTF-8.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* UTF-16 (NUL-terminated) to a new UTF-8 string. */
static char *utf16_to_utf8(const uint16_t *in)
{
    size_t n = 0;
    while (in && in[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = in[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && in[i + 1] >= 0xDC00 && in[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (in[++i] - 0xDC00);
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | (c >> 18); *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

/* The job log beside this library; answers the number of jobs recorded so far. */
static int record_job(int dylx, const char *type, int app, const char *xml)
{
    Dl_info info;
    char path[4096] = "PrintChannel.log";
    if (dladdr((void *)record_job, &info) && info.dli_fname) {
        snprintf(path, sizeof path, "%s", info.dli_fname);
        char *slash = strrchr(path, '/');
        snprintf(slash ? slash + 1 : path, sizeof path - (slash ? (size_t)(slash + 1 - path) : 0), "PrintChannel.log");
    }
    int jobs = 0, ch;
    FILE *f = fopen(path, "r");
    if (f) {
        while ((ch = fgetc(f)) != EOF) if (ch == '\n') jobs++;
        fclose(f);
    }
    f = fopen(path, "a");
    if (!f) return jobs;
    fprintf(f, "dylx=%d\ttype=%s\tapp=%d\txml=", dylx, type, app);
    for (const char *p = xml; *p; p++) fputc(*p == '\n' || *p == '\r' ? ' ' : *p, f);
    fputc('\n', f);
    fclose(f);
    return jobs + 1;
}

void CH_PostAndRecvExW(const uint16_t *inXml, int dylx, const uint16_t *type, int app, unsigned char *outXml)
{
    char *xml = utf16_to_utf8(inXml), *kind = utf16_to_utf8(type);
    for (char *p = kind; *p; p++) if (*p == '<' || *p == '>' || *p == '&' || *p == '"') *p = '_';
    if (!*xml) {
        sprintf((char *)outXml, "<?xml version=\"1.0\" encoding=\"utf-8\"?><business id=\"print\"><body><returncode>1</returncode>"
                "<returnmsg>打印内容为空</returnmsg><dylx>%d</dylx><type>%s</type><app>%d</app></body></business>", dylx, kind, app);
    } else {
        int job = record_job(dylx, kind, app, xml);
        sprintf((char *)outXml, "<?xml version=\"1.0\" encoding=\"utf-8\"?><business id=\"print\"><body><returncode>0</returncode>"
                "<returnmsg>打印成功</returnmsg><dylx>%d</dylx><type>%s</type><app>%d</app><jobno>%d</jobno><length>%zu</length></body></business>",
                dylx, kind, app, job, strlen(xml));
    }
    free(xml);
    free(kind);
}
