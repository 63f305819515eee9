/*
 * Host stand-in (part of libImpactHost.so): the C runtime (ucrtbase, VCRUNTIME140, MSVCP140) and
 * the small COM, OLE Automation, multimedia-timer and common-controls calls (ole32, OLEAUT32,
 * WINMM, COMCTL32). UTF-16 string functions, time, errno, the fatal paths (print, then abort),
 * VARIANT and BSTR, OLE dates and FILETIME.
 */
#define _GNU_SOURCE
#include "host.h"
#include <limits.h>
#include <signal.h>
#include <stdio.h>
#include <string.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

static void die(const char *what, const char *detail)
{
    fflush(stdout);
    fprintf(stderr, "host: %s%s%s\n", what, detail ? ": " : "", detail ? detail : "");
    fflush(stderr);
    raise(SIGABRT);
    _exit(134);
}

/* ---- UTF-16 strings ---- */

int wcscpy_s(wchar *dst, uint32_t size, const wchar *src)
{
    if (!dst || !size) return 22;                     /* EINVAL */
    if (!src) { dst[0] = 0; return 22; }
    size_t n = wlen(src);
    if (n >= size) { dst[0] = 0; return 34; }         /* ERANGE */
    for (size_t i = 0; i <= n; i++) dst[i] = src[i];
    return 0;
}

static wchar lower(wchar c) { return c >= 'A' && c <= 'Z' ? c + 32 : c; }

int _wcsicmp(const wchar *a, const wchar *b)
{
    if (!a || !b) return INT_MAX;
    while (*a && lower(*a) == lower(*b)) a++, b++;
    return (int)lower(*a) - (int)lower(*b);
}

static int isdelim(wchar c, const wchar *d)
{
    for (; *d; d++) if (*d == c) return 1;
    return 0;
}

/* the context is a pointer-sized slot (ushort**) */
wchar *wcstok_s(wchar *s, const wchar *delim, wchar **ctx)
{
    if (!ctx || !delim || (!s && !*ctx)) return NULL;
    if (!s) s = *ctx;
    while (*s && isdelim(*s, delim)) s++;
    if (!*s) { *ctx = s; return NULL; }
    wchar *tok = s;
    while (*s && !isdelim(*s, delim)) s++;
    if (*s) *s++ = 0;
    *ctx = s;
    return tok;
}

/* _wtoi */
int ParseWideInt(const wchar *s)
{
    if (!s) return 0;
    while (*s == ' ' || (*s >= 9 && *s <= 13)) s++;
    int neg = *s == '-';
    if (*s == '-' || *s == '+') s++;
    long long v = 0;
    for (; *s >= '0' && *s <= '9'; s++) {
        v = v * 10 + (*s - '0');
        if (v > (long long)INT_MAX + 1) break;
    }
    if (neg) v = -v;
    return v > INT_MAX ? INT_MAX : v < INT_MIN ? INT_MIN : (int)v;
}

/* ---- time ---- */

struct timeb64 { int64_t time; uint16_t millitm; int16_t timezone, dstflag; };

int _ftime64_s(struct timeb64 *t)
{
    if (!t) return 22;
    struct timespec ts;
    struct tm lt;
    clock_gettime(CLOCK_REALTIME, &ts);
    time_t now = ts.tv_sec;
    localtime_r(&now, &lt);
    t->time = ts.tv_sec;
    t->millitm = (uint16_t)(ts.tv_nsec / 1000000);
    t->dstflag = lt.tm_isdst > 0;
    t->timezone = (int16_t)(-(lt.tm_gmtoff - (lt.tm_isdst > 0 ? 3600 : 0)) / 60);
    return 0;
}

int _localtime64_s(int *out, const int64_t *t)
{
    if (!out || !t) return 22;
    time_t v = (time_t)*t;
    struct tm lt;
    if (*t < 0 || !localtime_r(&v, &lt)) { memset(out, 0xFF, 36); return 22; }
    int f[9] = { lt.tm_sec, lt.tm_min, lt.tm_hour, lt.tm_mday, lt.tm_mon, lt.tm_year,
                 lt.tm_wday, lt.tm_yday, lt.tm_isdst };
    memcpy(out, f, sizeof f);
    return 0;
}

int64_t _time64(int64_t *t)
{
    int64_t v = time(NULL);
    if (t) *t = v;
    return v;
}

/* ---- errors and the fatal paths ---- */

static __thread int err_no;
int *_errno(void) { return &err_no; }
void _invalid_parameter_noinfo(void) { die("invalid parameter passed to a C runtime function", NULL); }
void _invalid_parameter_noinfo_noreturn(void) { _invalid_parameter_noinfo(); }
void abort(void) { die("abort() called", NULL); }
void terminate(void) { die("terminate() called", NULL); }
void _cexit(void) { }
void ThrowLengthError(const char *msg) { die("std::length_error", msg); }
void ThrowOutOfRange(const char *msg) { die("std::out_of_range", msg); }
void _CxxThrowException(void *obj, void *info) { (void)obj; (void)info; die("C++ exception thrown", NULL); }

/* ---- ole32, OLEAUT32 ---- */

int CoInitialize(void *r) { (void)r; return 0; }
int CoInitializeSecurity(void *a, int b, void *c, void *d, uint32_t e, uint32_t f, void *g, uint32_t h, void *i)
{
    (void)a; (void)b; (void)c; (void)d; (void)e; (void)f; (void)g; (void)h; (void)i;
    return 0;
}
void CoUninitialize(void) { }

int CoFileTimeNow(uint32_t *ft)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    uint64_t v = ((uint64_t)ts.tv_sec + 11644473600ull) * 10000000ull + ts.tv_nsec / 100;
    ft[0] = (uint32_t)v;
    ft[1] = (uint32_t)(v >> 32);
    return 0;
}

/* a BSTR: UTF-16 text with its byte length at -4 */
wchar *SysAllocString(const wchar *s)
{
    if (!s) return NULL;
    uint32_t n = (uint32_t)wlen(s);
    char *b = low_alloc(4 + n * 2 + 2);
    if (!b) return NULL;
    *(uint32_t *)b = n * 2;
    memcpy(b + 4, s, n * 2);
    return (wchar *)(b + 4);
}

void SysFreeString(wchar *s) { if (s) low_free((char *)s - 4); }

#define VT_BSTR 8
void VariantInit(void *v) { memset(v, 0, 16); }

int VariantClear(void *v)
{
    if (!v) return 0;
    if (*(uint16_t *)v == VT_BSTR) SysFreeString(PTR(*(uint32_t *)((char *)v + 8)));
    memset(v, 0, 16);
    return 0;
}

int VariantCopy(void *dst, const void *src)
{
    if (!dst || !src) return (int)0x80070057;
    if (dst == src) return 0;
    VariantClear(dst);
    memcpy(dst, src, 16);
    if (*(const uint16_t *)src == VT_BSTR) {
        wchar *b = SysAllocString(PTR(*(const uint32_t *)((const char *)src + 8)));
        *(uint32_t *)((char *)dst + 8) = (uint32_t)P(b);
    }
    return 0;
}

/* OLE dates: days since 1899-12-30; a negative date keeps its time of day as a positive fraction */
static long days_from_civil(long y, long m, long d)
{
    y -= m <= 2;
    long era = (y >= 0 ? y : y - 399) / 400, yoe = y - era * 400;
    long doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    return era * 146097 + yoe * 365 + yoe / 4 - yoe / 100 + doy - 719468;
}

static void civil_from_days(long z, long *y, long *m, long *d)
{
    z += 719468;
    long era = (z >= 0 ? z : z - 146096) / 146097, doe = z - era * 146097;
    long yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365, doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
    long mp = (5 * doy + 2) / 153;
    *d = doy - (153 * mp + 2) / 5 + 1;
    *m = mp + (mp < 10 ? 3 : -9);
    *y = yoe + era * 400 + (*m <= 2);
}

#define OLE_EPOCH (-25569L)   /* 1899-12-30 in days since 1970-01-01 */

/* SYSTEMTIME: year, month, day of week, day, hour, minute, second, milliseconds (ignored, as in Windows) */
int SystemTimeToVariantTime(const uint16_t *st, double *out)
{
    if (!st || !out || st[0] < 100 || st[0] > 9999 || st[1] < 1 || st[1] > 12 || st[3] < 1 || st[3] > 31)
        return 0;
    long days = days_from_civil(st[0], st[1], st[3]) - OLE_EPOCH;
    double frac = (st[4] * 3600 + st[5] * 60 + st[6]) / 86400.0;
    *out = days >= 0 ? days + frac : days - frac;
    return 1;
}

int VariantTimeToSystemTime(double t, uint16_t *st)
{
    if (!st || t < -657434.0 || t > 2958465.999) return 0;
    long days = (long)t;                              /* toward zero: the calendar day */
    double frac = t - days;
    long secs = (long)((frac < 0 ? -frac : frac) * 86400.0 + 0.5);
    if (secs >= 86400) { secs -= 86400; days++; }
    long y, m, d, z = days + OLE_EPOCH;
    civil_from_days(z, &y, &m, &d);
    st[0] = y; st[1] = m; st[2] = (uint16_t)(((z % 7) + 11) % 7); st[3] = d;
    st[4] = secs / 3600; st[5] = secs / 60 % 60; st[6] = secs % 60; st[7] = 0;
    return 1;
}

/* ---- WINMM, COMCTL32 ---- */

uint32_t timeGetDevCaps(uint32_t *caps, uint32_t size)
{
    if (!caps || size < 8) return 97;                 /* TIMERR_STRUCT */
    caps[0] = 1;
    caps[1] = 1000000;
    return 0;
}
uint32_t timeBeginPeriod(uint32_t ms) { (void)ms; return 0; }
uint32_t timeEndPeriod(uint32_t ms) { (void)ms; return 0; }
int InitCommonControlsEx(void *icc) { (void)icc; return 1; }
