/*
 * Stand-in for the digital-invoice platform adapter JSAdaAPI.dll (JsAdaOpen, JsAdaSend, JsAdaClose, JsAdaError).
 * A request is JSON naming its interface in "method": "OpenBlueInvoice" issues a blue invoice (a new number FPHM and
 * the date KPRQ), "QueryInvoice" answers whether the number in "FPHM" was issued here; another method is refused
 * with code 1001, a request before JsAdaOpen with 1002. A "wait" (milliseconds) holds the answer back that long.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

static int opened, last_error;
static long long first_number, last_number;

/* The value of "key" in json (a string without its quotes, or a number) into out; 0 when absent. */
static int field(const char *json, const char *key, char *out, size_t size)
{
    char pattern[64];
    const char *p, *end;
    snprintf(pattern, sizeof pattern, "\"%s\"", key);
    p = strstr(json, pattern);
    if (!p) return 0;
    p += strlen(pattern);
    while (*p == ' ' || *p == ':') p++;
    if (*p == '"') {
        end = strchr(++p, '"');
        if (!end) return 0;
    } else {
        end = p + strcspn(p, ",} ");
    }
    size_t n = (size_t)(end - p) < size - 1 ? (size_t)(end - p) : size - 1;
    memcpy(out, p, n);
    out[n] = 0;
    return 1;
}

int JsAdaOpen(void)
{
    opened = 1;
    last_error = 0;
    return 1;
}

int JsAdaClose(int id)
{
    (void)id;
    opened = 0;
    return 0;
}

int JsAdaError(void)
{
    return last_error;
}

int JsAdaSend(const char *reqJson, char *resJson, int resJsonLen)
{
    char method[64] = "", value[64] = "";
    if (field(reqJson, "wait", value, sizeof value)) {
        /* Mono's signals interrupt the sleep: sleep again for what remains. */
        int ms = atoi(value);
        struct timespec left = { ms / 1000, (long)(ms % 1000) * 1000000L };
        while (nanosleep(&left, &left) == -1 && errno == EINTR) {
        }
    }
    field(reqJson, "method", method, sizeof method);
    if (!opened) {
        last_error = 1002;
        snprintf(resJson, (size_t)resJsonLen, "{\"code\":1002,\"msg\":\"接口未初始化\"}");
    } else if (strcmp(method, "OpenBlueInvoice") == 0) {
        char date[32];
        time_t now = time(NULL);
        if (!first_number) first_number = last_number = (long long)now * 1000;
        strftime(date, sizeof date, "%Y-%m-%d %H:%M:%S", localtime(&now));
        snprintf(resJson, (size_t)resJsonLen, "{\"code\":0,\"method\":\"OpenBlueInvoice\",\"FPHM\":\"%020lld\",\"KPRQ\":\"%s\"}", ++last_number, date);
        last_error = 0;
    } else if (strcmp(method, "QueryInvoice") == 0) {
        long long number;
        field(reqJson, "FPHM", value, sizeof value);
        number = atoll(value);
        snprintf(resJson, (size_t)resJsonLen, "{\"code\":0,\"method\":\"QueryInvoice\",\"FPHM\":\"%s\",\"issued\":%s}",
                 value, first_number && number > first_number && number <= last_number ? "true" : "false");
        last_error = 0;
    } else {
        last_error = 1001;
        snprintf(resJson, (size_t)resJsonLen, "{\"code\":1001,\"msg\":\"不支持的接口：%s\"}", method);
    }
    return last_error;
}
