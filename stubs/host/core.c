/*
 * Host stand-in (part of libImpactHost.so): the core. It stands for the low-level parts of
 * Windows and the C runtime that the program and the rest of the host build on: memory below
 * 2 GB (operator new/delete, malloc/free, memmove), EncodePointer/DecodePointer, calls into the
 * program through its registered dispatcher, UTF-16 helpers, and KERNEL32's last error, critical
 * sections, events, named mutexes, handles, module name and WideCharToMultiByte.
 */
#define _GNU_SOURCE
#include "host.h"
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/mman.h>
#include <time.h>
#include <unistd.h>

/* ---- memory below 2 GB: one MAP_32BIT region, a 16-byte header, free lists by size class ---- */

#define MAGIC_USED 0xA110C8EDu
#define MAGIC_FREE 0xF4EEB10Cu
#define NCLASS 300
struct hdr { uint32_t magic, cls; uint64_t cap; };

static char *rbase, *rtop, *rend;
static void *freel[NCLASS];
static pthread_mutex_t lowlock = PTHREAD_MUTEX_INITIALIZER;

static int region_init(void)
{
    for (size_t sz = 256u << 20; sz >= (16u << 20); sz >>= 1) {
        void *p = mmap(NULL, sz, PROT_READ | PROT_WRITE,
                       MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT | MAP_NORESERVE, -1, 0);
        if (p != MAP_FAILED) {
            rbase = rtop = p;
            rend = rbase + sz;
            return 1;
        }
    }
    fprintf(stderr, "host: cannot map memory below 2 GB\n");
    return 0;
}

/* size class of a payload of n bytes: 16-byte steps up to 4 KB, then powers of two */
static uint32_t size_class(size_t n, size_t *cap)
{
    if (n == 0) n = 1;
    if (n <= 4096) {
        *cap = (n + 15) & ~(size_t)15;
        return (uint32_t)(*cap / 16);
    }
    uint32_t k = 13;
    while (((size_t)1 << k) < n) k++;
    *cap = (size_t)1 << k;
    return 256 + k - 12;
}

void *low_alloc(size_t n)
{
    size_t cap;
    if (n > (64u << 20)) return NULL;
    uint32_t cls = size_class(n, &cap);
    pthread_mutex_lock(&lowlock);
    struct hdr *h = NULL;
    int reused = 0;
    if (!rbase && !region_init()) { pthread_mutex_unlock(&lowlock); return NULL; }
    if (freel[cls]) {
        void *p = freel[cls];
        freel[cls] = *(void **)p;
        h = (struct hdr *)p - 1;
        reused = 1;
    } else if ((size_t)(rend - rtop) >= cap + sizeof *h) {
        h = (struct hdr *)rtop;
        rtop += cap + sizeof *h;
        h->cls = cls;
        h->cap = cap;
    }
    if (h) h->magic = MAGIC_USED;
    pthread_mutex_unlock(&lowlock);
    if (!h) { fprintf(stderr, "host: low memory exhausted (%zu bytes asked)\n", n); return NULL; }
    if (reused) memset(h + 1, 0, cap);
    return h + 1;
}

/* 1 if p is the start of a live block from low_alloc */
int low_block(const void *p)
{
    const char *c = p;
    if (!rbase || c < rbase + sizeof(struct hdr) || c >= rtop || ((uintptr_t)c & 15)) return 0;
    return ((const struct hdr *)c - 1)->magic == MAGIC_USED;
}

void low_free(void *p)
{
    if (!p) return;
    if (!low_block(p)) {
        if ((char *)p >= rbase && (char *)p < rtop)
            fprintf(stderr, "host: free of %p which is not a live block\n", p);
        return;
    }
    struct hdr *h = (struct hdr *)p - 1;
    pthread_mutex_lock(&lowlock);
    h->magic = MAGIC_FREE;
    *(void **)p = freel[h->cls];
    freel[h->cls] = p;
    pthread_mutex_unlock(&lowlock);
}

static void *new_or_die(uint32_t n)
{
    void *p = low_alloc(n);
    if (!p) { fprintf(stderr, "host: operator new(%u) failed\n", n); fflush(stderr); abort(); }
    return p;
}

/* EntryPoint "new": operator new */
void *new(uint32_t n) { return new_or_die(n); }
void delete(void *p) { low_free(p); }
void deleteSized(void *p, uint32_t n) { (void)n; low_free(p); }
void DeleteArray(void *p) { low_free(p); }
void DeleteArraySized(void *p, uint32_t n) { (void)n; low_free(p); }
void *AllocateMemory(uint32_t n) { return low_alloc(n); }
/* the program's free(): only host memory is ever handed to it */
void free(void *p) { low_free(p); }
void *LocalFree(void *p) { low_free(p); return NULL; }

__attribute__((optimize("no-tree-loop-distribute-patterns")))
void *memmove(void *dst, const void *src, uint32_t n)
{
    unsigned char *d = dst;
    const unsigned char *s = src;
    if (d < s) for (uint32_t i = 0; i < n; i++) d[i] = s[i];
    else for (uint32_t i = n; i > 0; i--) d[i - 1] = s[i - 1];
    return dst;
}

/* ---- EncodePointer/DecodePointer: a token is 2*index+1 < 65536, never a valid address ---- */

#define NENC 32768
static void *enc[NENC];
static int nenc;
static pthread_mutex_t enclock = PTHREAD_MUTEX_INITIALIZER;

void *EncodePointer(void *p)
{
    int i;
    pthread_mutex_lock(&enclock);
    for (i = 0; i < nenc && enc[i] != p; i++) ;
    if (i == nenc && nenc < NENC) enc[nenc++] = p;
    pthread_mutex_unlock(&enclock);
    if (i == NENC) { fprintf(stderr, "host: EncodePointer table full\n"); return p; }
    return (void *)(uintptr_t)(2 * i + 1);
}

void *DecodePointer(void *p)
{
    uintptr_t v = (uintptr_t)p;
    void *r = p;
    pthread_mutex_lock(&enclock);
    if (v < 2 * NENC && (v & 1) && (int)(v / 2) < nenc) r = enc[v / 2];
    pthread_mutex_unlock(&enclock);
    return r;
}

/* ---- calls into the program ---- */

static HostDispatch dispatcher;

void HostSetDispatcher(HostDispatch f) { dispatcher = f; }

int host_call(int fn, int sig, int a0, int a1, int a2, int a3, int a4)
{
    if (!dispatcher) { fprintf(stderr, "host: call with no dispatcher registered\n"); return 0; }
    return dispatcher(fn, sig, a0, a1, a2, a3, a4);
}

int vslot(void *obj, int slot)
{
    if (!obj) return 0;
    uint32_t vt = *(uint32_t *)obj;
    if (!vt) return 0;
    return (int)((uint32_t *)PTR(vt))[slot];
}

int vcall(void *obj, int slot, int sig, int a1, int a2, int a3, int a4)
{
    int fn = vslot(obj, slot);
    return fn ? host_call(fn, sig, P(obj), a1, a2, a3, a4) : 0;
}

/* ---- UTF-16 text ---- */

size_t wlen(const wchar *s)
{
    size_t n = 0;
    if (s) while (s[n]) n++;
    return n;
}

wchar *wdup(const wchar *s)
{
    if (!s) return NULL;
    size_t n = wlen(s);
    wchar *d = low_alloc((n + 1) * 2);
    if (d) memcpy(d, s, n * 2);
    return d;
}

/* n units of UTF-16 to UTF-8; writes whole characters while they fit in cap; returns bytes needed */
size_t utf16_to_utf8(const wchar *s, size_t n, char *out, size_t cap)
{
    size_t need = 0;
    if (!out) cap = 0;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000)
            c = 0xFFFD;
        unsigned char b[4];
        int k;
        if (c < 0x80) { b[0] = c; k = 1; }
        else if (c < 0x800) { b[0] = 0xC0 | c >> 6; b[1] = 0x80 | (c & 63); k = 2; }
        else if (c < 0x10000) { b[0] = 0xE0 | c >> 12; b[1] = 0x80 | ((c >> 6) & 63); b[2] = 0x80 | (c & 63); k = 3; }
        else { b[0] = 0xF0 | c >> 18; b[1] = 0x80 | ((c >> 12) & 63); b[2] = 0x80 | ((c >> 6) & 63); b[3] = 0x80 | (c & 63); k = 4; }
        if (need + k <= cap) memcpy(out + need, b, k);
        else cap = 0;
        need += k;
    }
    return need;
}

/* NUL-terminated UTF-8 to UTF-16; writes up to cap units; returns units needed (no NUL) */
size_t utf8_to_utf16(const char *s, wchar *out, size_t cap)
{
    const unsigned char *u = (const unsigned char *)s;
    size_t n = 0;
    while (*u) {
        uint32_t c = *u++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (c >= 0x80 && c < 0xC0) c = 0xFFFD;
        else if (more) c &= 0x3F >> more;
        for (; more && (*u & 0xC0) == 0x80; more--) c = c << 6 | (*u++ & 63);
        if (more) c = 0xFFFD;
        if (c >= 0x10000) {
            if (out && n + 2 <= cap) { out[n] = 0xD800 + ((c - 0x10000) >> 10); out[n + 1] = 0xDC00 + (c & 0x3FF); }
            n += 2;
        } else {
            if (out && n < cap) out[n] = c;
            n++;
        }
    }
    return n;
}

wchar *wfromutf8(const char *s)
{
    if (!s) return NULL;
    size_t n = utf8_to_utf16(s, NULL, 0);
    wchar *w = low_alloc((n + 1) * 2);
    if (w) utf8_to_utf16(s, w, n);
    return w;
}

char *wtoutf8(const wchar *s, char *buf, size_t n)
{
    if (!n) return buf;
    size_t k = 0, len = wlen(s);
    for (size_t i = 0; i < len; i++) {     /* whole characters while they fit */
        size_t w = (s[i] >= 0xD800 && s[i] < 0xDC00 && i + 1 < len) ? 2 : 1;
        size_t b = utf16_to_utf8(s + i, w, NULL, 0);
        if (k + b > n - 1) break;
        utf16_to_utf8(s + i, w, buf + k, b);
        k += b;
        i += w - 1;
    }
    buf[k] = 0;
    return buf;
}

/* UTF-8 copy in low memory (low_free it) */
char *wtoutf8_alloc(const wchar *s)
{
    size_t n = s ? utf16_to_utf8(s, wlen(s), NULL, 0) : 0;
    char *b = low_alloc(n + 1);
    if (b && s) utf16_to_utf8(s, wlen(s), b, n);
    return b;
}

/* ---- KERNEL32 ---- */

static __thread uint32_t last_error;
void host_set_last_error(uint32_t e) { last_error = e; }
uint32_t GetLastError(void) { return last_error; }

void Sleep(uint32_t ms)
{
    struct timespec t = { ms / 1000, (long)(ms % 1000) * 1000000 };
    while (nanosleep(&t, &t) && errno == EINTR) ;
}

int WideCharToMultiByte(uint32_t cp, uint32_t flags, const wchar *w, int cw, char *out, int cb,
                        const char *defchar, int *useddef)
{
    (void)cp; (void)flags; (void)defchar;
    if (!w || cw == 0 || cw < -1 || cb < 0) { last_error = 87; return 0; }
    size_t n = cw == -1 ? wlen(w) + 1 : (size_t)cw;
    size_t need = utf16_to_utf8(w, n, NULL, 0);
    if (useddef) *useddef = 0;
    if (cb == 0) return (int)need;
    utf16_to_utf8(w, n, out, cb);
    if (need > (size_t)cb) { last_error = 122; return 0; }
    return (int)need;
}

/* critical sections: +0 of the 24-byte struct holds a 4-byte pointer to a recursive mutex */
static pthread_mutex_t cslock = PTHREAD_MUTEX_INITIALIZER;

static pthread_mutex_t *cs_mutex(void *cs, int create)
{
    uint32_t *f = cs;
    if (!*f && create) {
        pthread_mutex_lock(&cslock);
        if (!*f) {
            pthread_mutex_t *m = low_alloc(sizeof *m);
            pthread_mutexattr_t a;
            pthread_mutexattr_init(&a);
            pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE);
            pthread_mutex_init(m, &a);
            pthread_mutexattr_destroy(&a);
            *f = (uint32_t)P(m);
        }
        pthread_mutex_unlock(&cslock);
    }
    return PTR(*f);
}

int InitializeCriticalSectionAndSpinCount(void *cs, uint32_t spin)
{
    (void)spin;
    memset(cs, 0, 24);
    return cs_mutex(cs, 1) != NULL;
}
void EnterCriticalSection(void *cs) { pthread_mutex_lock(cs_mutex(cs, 1)); }
void LeaveCriticalSection(void *cs)
{
    pthread_mutex_t *m = cs_mutex(cs, 0);
    if (m) pthread_mutex_unlock(m);
}
void DeleteCriticalSection(void *cs)
{
    pthread_mutex_t *m = cs_mutex(cs, 0);
    if (!m) return;
    pthread_mutex_destroy(m);
    low_free(m);
    *(uint32_t *)cs = 0;
}

/* handles: low-memory records for events and named mutexes */
#define HMAGIC 0x48414E44u
enum { H_MUTEX = 1, H_EVENT };
struct hobj {
    uint32_t magic, kind;
    int fd, manual, signaled;
    pthread_mutex_t m;
    pthread_cond_t c;
};

static struct hobj *hget(void *h)
{
    struct hobj *o = h;
    return low_block(h) && o->magic == HMAGIC ? o : NULL;
}

void *event_create(int manual, int initial)
{
    struct hobj *o = low_alloc(sizeof *o);
    pthread_condattr_t a;
    o->magic = HMAGIC;
    o->kind = H_EVENT;
    o->manual = manual != 0;
    o->signaled = initial != 0;
    pthread_mutex_init(&o->m, NULL);
    pthread_condattr_init(&a);
    pthread_condattr_setclock(&a, CLOCK_MONOTONIC);
    pthread_cond_init(&o->c, &a);
    pthread_condattr_destroy(&a);
    return o;
}

int SetEvent(void *h)
{
    struct hobj *o = hget(h);
    if (!o || o->kind != H_EVENT) { last_error = 6; return 0; }
    pthread_mutex_lock(&o->m);
    o->signaled = 1;
    if (o->manual) pthread_cond_broadcast(&o->c); else pthread_cond_signal(&o->c);
    pthread_mutex_unlock(&o->m);
    return 1;
}

uint32_t WaitForSingleObject(void *h, uint32_t ms)
{
    struct hobj *o = hget(h);
    if (!o) { last_error = 6; return 0xFFFFFFFFu; }
    if (o->kind != H_EVENT) return 0;
    struct timespec end;
    clock_gettime(CLOCK_MONOTONIC, &end);
    end.tv_sec += ms / 1000;
    end.tv_nsec += (long)(ms % 1000) * 1000000;
    if (end.tv_nsec >= 1000000000) { end.tv_sec++; end.tv_nsec -= 1000000000; }
    pthread_mutex_lock(&o->m);
    while (!o->signaled) {
        if (ms == 0xFFFFFFFFu) pthread_cond_wait(&o->c, &o->m);
        else if (pthread_cond_timedwait(&o->c, &o->m, &end) == ETIMEDOUT && !o->signaled) break;
    }
    int got = o->signaled;
    if (got && !o->manual) o->signaled = 0;
    pthread_mutex_unlock(&o->m);
    return got ? 0 : 258;
}

/* a named mutex that other processes see: an flock'ed file in the temp directory */
void *CreateMutexW(void *sa, int initialOwner, const wchar *name)
{
    (void)sa; (void)initialOwner;
    struct hobj *o = low_alloc(sizeof *o);
    o->magic = HMAGIC;
    o->kind = H_MUTEX;
    o->fd = -1;
    last_error = 0;
    if (!name) return o;
    char n[256], path[PATH_MAX];
    const char *tmp = getenv("TMPDIR");
    wtoutf8(name, n, sizeof n);
    for (char *c = n; *c; c++)
        if (!((*c >= 'a' && *c <= 'z') || (*c >= 'A' && *c <= 'Z') || (*c >= '0' && *c <= '9') || *c == '.' || *c == '-'))
            *c = '_';
    snprintf(path, sizeof path, "%s/%s.mutex", tmp && *tmp ? tmp : "/tmp", n);
    o->fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
    if (o->fd < 0) {
        last_error = errno == EACCES ? 5 : 3;
        low_free(o);
        return NULL;
    }
    if (flock(o->fd, LOCK_EX | LOCK_NB) != 0) last_error = 183;   /* ERROR_ALREADY_EXISTS */
    return o;
}

int CloseHandle(void *h)
{
    struct hobj *o = hget(h);
    if (!o) { last_error = 6; return 0; }
    if (o->kind == H_MUTEX && o->fd >= 0) close(o->fd);
    if (o->kind == H_EVENT) { pthread_cond_destroy(&o->c); pthread_mutex_destroy(&o->m); }
    o->magic = 0;
    low_free(o);
    return 1;
}

void *GetModuleHandleW(const wchar *name) { (void)name; return (void *)(uintptr_t)0x00400000; }

/* the running .exe: the first argument of the command line ending in ".exe", made absolute */
uint32_t GetModuleFileNameW(void *module, wchar *buf, uint32_t size)
{
    (void)module;
    char cmd[8192], path[PATH_MAX], full[PATH_MAX];
    path[0] = 0;
    int fd = open("/proc/self/cmdline", O_RDONLY);
    ssize_t n = fd >= 0 ? read(fd, cmd, sizeof cmd - 1) : -1;
    if (fd >= 0) close(fd);
    for (ssize_t i = 0; n > 0 && i < n; i += strlen(cmd + i) + 1) {
        cmd[n] = 0;
        size_t l = strlen(cmd + i);
        if (l > 4 && !strcasecmp(cmd + i + l - 4, ".exe")) {
            if (cmd[i] == '/') snprintf(path, sizeof path, "%s", cmd + i);
            else if (getcwd(full, sizeof full)) snprintf(path, sizeof path, "%s/%s", full, cmd + i);
            break;
        }
    }
    if (!path[0]) {
        ssize_t k = readlink("/proc/self/exe", path, sizeof path - 1);
        path[k > 0 ? k : 0] = 0;
    }
    if (realpath(path, full)) snprintf(path, sizeof path, "%s", full);
    if (!buf || !size) { last_error = 122; return 0; }
    size_t need = utf8_to_utf16(path, buf, size - 1);
    if (need >= size) {
        buf[size - 1] = 0;
        last_error = 122;
        return size;
    }
    buf[need] = 0;
    last_error = 0;
    return (uint32_t)need;
}
