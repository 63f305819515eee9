/*
 * Host stand-in (part of libImpactHost.so): stands for the C runtime (ucrtbase, VCRUNTIME140,
 * MSVCP140) and the small ole32, OLEAUT32, WINMM and COMCTL32 calls: UTF-16 string functions,
 * time, errno, the fatal paths (print, then abort), VARIANT and BSTR, OLE dates and FILETIME.
 */
#define _GNU_SOURCE
#include "core.h"
#include <limits.h>
#include <signal.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

void host_die(const char *what, const char *detail)
{
    fflush(stdout);
    fprintf(stderr, "host: %s%s%s\n", what, detail ? ": " : "", detail ? detail : "");
    fflush(stderr);
    raise(SIGABRT);
    _exit(134);
}

int wcscpy_s(wchar *dst, uint32_t size, const wchar *src)
{
    if (!dst || !size) return 22;                /* EINVAL */
    size_t n = wlen(src);
    dst[0] = 0;
    if (!src) return 22;
    if (n >= size) return 34;                    /* ERANGE */
    memcpy(dst, src, (n + 1) * 2);
    return 0;
}

static int lower(wchar c) { return c >= 'A' && c <= 'Z' ? c + 32 : c; }

int _wcsicmp(const wchar *a, const wchar *b)
{
    if (!a || !b) return INT_MAX;
    while (*a && lower(*a) == lower(*b)) a++, b++;
    return lower(*a) - lower(*b);
}

static int isdelim(wchar c, const wchar *d)
{
    while (*d && *d != c) d++;
    return c && *d == c;
}

/* the context is a pointer-sized slot */
wchar *wcstok_s(wchar *s, const wchar *delim, wchar **ctx)
{
    if (!ctx || !delim || (!s && !(s = *ctx))) return NULL;
    while (isdelim(*s, delim)) s++;
    wchar *tok = *s ? s : NULL;
    while (*s && !isdelim(*s, delim)) s++;
    if (*s) *s++ = 0;
    *ctx = s;
    return tok;
}

int ParseWideInt(const wchar *s)                 /* _wtoi */
{
    long long v = 0;
    int neg;
    if (!s) return 0;
    while (*s == ' ' || (*s >= 9 && *s <= 13)) s++;
    if ((neg = *s == '-') || *s == '+') s++;
    for (; *s >= '0' && *s <= '9' && v <= INT_MAX; s++) v = v * 10 + (*s - '0');
    v = neg ? -v : v;
    return v > INT_MAX ? INT_MAX : v < INT_MIN ? INT_MIN : (int)v;
}

/* struct __timeb64: int64 time, uint16 millitm, int16 timezone (minutes west), int16 dstflag */
int _ftime64_s(void *t)
{
    struct timespec ts;
    struct tm lt;
    if (!t) return 22;
    clock_gettime(CLOCK_REALTIME, &ts);
    localtime_r(&ts.tv_sec, &lt);
    int64_t sec = ts.tv_sec;
    int16_t f[3] = { (int16_t)(ts.tv_nsec / 1000000),
                     (int16_t)(-(lt.tm_gmtoff - (lt.tm_isdst > 0 ? 3600 : 0)) / 60), lt.tm_isdst > 0 };
    memcpy(t, &sec, 8);
    memcpy((char *)t + 8, f, 6);
    return 0;
}

int _localtime64_s(int *out, const int64_t *t)
{
    struct tm lt;
    time_t v;
    if (!out || !t) return 22;
    v = (time_t)*t;
    if (*t < 0 || !localtime_r(&v, &lt)) { memset(out, 0xFF, 36); return 22; }
    int f[9] = { lt.tm_sec, lt.tm_min, lt.tm_hour, lt.tm_mday, lt.tm_mon, lt.tm_year, lt.tm_wday, lt.tm_yday, lt.tm_isdst };
    memcpy(out, f, sizeof f);
    return 0;
}

int64_t _time64(int64_t *t)
{
    int64_t v = time(NULL);
    if (t) *t = v;
    return v;
}

static __thread int err_no;
int *_errno(void) { return &err_no; }
void _invalid_parameter_noinfo(void) { host_die("invalid parameter passed to a C runtime function", NULL); }
void _invalid_parameter_noinfo_noreturn(void) { _invalid_parameter_noinfo(); }
void abort(void) { host_die("abort() called", NULL); }
void terminate(void) { host_die("terminate() called", NULL); }
void _cexit(void) { }
void ThrowLengthError(const char *msg) { host_die("std::length_error", msg); }
void ThrowOutOfRange(const char *msg) { host_die("std::out_of_range", msg); }
void _CxxThrowException(void *obj, void *info) { host_die("C++ exception thrown", NULL); }

/* ---- ole32, OLEAUT32 ---- */

int CoInitialize(void *r) { return 0; }
int CoInitializeSecurity(void *a, int b, void *c, void *d, uint32_t e, uint32_t f, void *g, uint32_t h, void *i)
{
    return 0;
}
void CoUninitialize(void) { }

int CoFileTimeNow(uint32_t *ft)                  /* 100 ns since 1601 UTC */
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    uint64_t v = ((uint64_t)ts.tv_sec + 11644473600ull) * 10000000ull + ts.tv_nsec / 100;
    ft[0] = (uint32_t)v;
    ft[1] = (uint32_t)(v >> 32);
    return 0;
}

wchar *SysAllocString(const wchar *s)            /* the byte length sits at -4 */
{
    if (!s) return NULL;
    uint32_t n = (uint32_t)wlen(s) * 2;
    char *b = low_alloc(4 + n + 2);
    memcpy(b, &n, 4);
    memcpy(b + 4, s, n);
    return (wchar *)(b + 4);
}
void SysFreeString(wchar *s) { if (s) low_free((char *)s - 4); }

void VariantInit(void *v) { memset(v, 0, 16); }
int VariantClear(void *v)                        /* VT_BSTR 8 owns its text */
{
    if (v && *(uint16_t *)v == 8) SysFreeString(PTR(U32(v, 8)));
    if (v) memset(v, 0, 16);
    return 0;
}
int VariantCopy(void *dst, const void *src)
{
    if (!dst || !src) return (int)0x80070057;
    if (dst == src) return 0;
    VariantClear(dst);
    memcpy(dst, src, 16);
    if (*(const uint16_t *)src == 8) U32(dst, 8) = (uint32_t)P(SysAllocString(PTR(U32(src, 8))));
    return 0;
}

/* OLE dates: days since 1899-12-30, a negative date keeping its time of day as a positive
   fraction. SYSTEMTIME: year, month, weekday, day, hour, minute, second, ms (ignored, as in Windows) */
int SystemTimeToVariantTime(const uint16_t *st, double *out)
{
    if (!st || !out || st[0] < 100 || st[0] > 9999 || st[1] < 1 || st[1] > 12 || st[3] < 1 || st[3] > 31) return 0;
    struct tm t = { .tm_year = st[0] - 1900, .tm_mon = st[1] - 1, .tm_mday = st[3] };
    long days = (long)(timegm(&t) / 86400) + 25569;
    double frac = (st[4] * 3600 + st[5] * 60 + st[6]) / 86400.0;
    *out = days >= 0 ? days + frac : days - frac;
    return 1;
}

int VariantTimeToSystemTime(double d, uint16_t *st)
{
    struct tm g;
    if (!st || d < -657434.0 || d > 2958465.999) return 0;
    long days = (long)d, secs = (long)((d < 0 ? days - d : d - days) * 86400.0 + 0.5);
    time_t t = (time_t)(days - 25569) * 86400 + secs;
    gmtime_r(&t, &g);
    uint16_t v[8] = { g.tm_year + 1900, g.tm_mon + 1, g.tm_wday, g.tm_mday, g.tm_hour, g.tm_min, g.tm_sec, 0 };
    memcpy(st, v, 16);
    return 1;
}

/* ---- WINMM, COMCTL32 ---- */

uint32_t timeGetDevCaps(uint32_t *caps, uint32_t size)
{
    if (!caps || size < 8) return 97;            /* TIMERR_STRUCT */
    caps[0] = 1;
    caps[1] = 1000000;
    return 0;
}
uint32_t timeBeginPeriod(uint32_t ms) { return 0; }
uint32_t timeEndPeriod(uint32_t ms) { return 0; }
int InitCommonControlsEx(void *icc) { return 1; }
