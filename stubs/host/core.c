/*
 * Host stand-in (part of libImpactHost.so), the core: stands for the low-level parts of Windows
 * and the C runtime the rest builds on. Memory below 2 GB (operator new/delete, malloc/free),
 * memmove, EncodePointer/DecodePointer, calls into the program through its dispatcher, UTF-16
 * helpers, and KERNEL32's last error, critical sections, events, named mutexes, handles, module
 * name and WideCharToMultiByte.
 */
#define _GNU_SOURCE
#include "core.h"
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

/* ---- low memory: one MAP_32BIT region, a 16-byte header per block, free lists by size class ---- */

#define MAGIC_USED 0xA110C8EDu
#define MAGIC_FREE 0xF4EEB10Cu
struct hdr { uint32_t magic, cls; uint64_t cap; };
static char *rbase, *rtop, *rend;
static void *freel[300];
static pthread_mutex_t lowlock = PTHREAD_MUTEX_INITIALIZER;

void *low_alloc(size_t n)
{
    size_t cap = n <= 4096 ? ((n ? n : 1) + 15) & ~(size_t)15 : 8192;   /* 16-byte steps, then powers of two */
    uint32_t cls = (uint32_t)(cap / 16);
    if (n > (64u << 20)) return NULL;
    if (n > 4096) for (cls = 257; cap < n; cap *= 2) cls++;
    struct hdr *h = NULL;
    pthread_mutex_lock(&lowlock);
    for (size_t sz = 256u << 20; !rbase && sz >= (16u << 20); sz /= 2) {
        void *p = mmap(NULL, sz, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT | MAP_NORESERVE, -1, 0);
        if (p != MAP_FAILED) rbase = rtop = p, rend = rbase + sz;
    }
    if (freel[cls]) {
        h = (struct hdr *)freel[cls] - 1;
        freel[cls] = *(void **)freel[cls];
        memset(h + 1, 0, cap);
    } else if (rbase && (size_t)(rend - rtop) >= cap + sizeof *h) {
        h = (struct hdr *)rtop;
        rtop += cap + sizeof *h;
        h->cls = cls;
        h->cap = cap;
    }
    if (h) h->magic = MAGIC_USED;
    pthread_mutex_unlock(&lowlock);
    if (!h) fprintf(stderr, "host: no memory below 2 GB for %zu bytes\n", n);
    return h ? h + 1 : NULL;
}

int low_block(const void *p)
{
    const char *c = p;
    return rbase && c >= rbase + sizeof(struct hdr) && c < rtop && !((uintptr_t)c & 15) &&
           ((const struct hdr *)c - 1)->magic == MAGIC_USED;
}

void low_free(void *p)
{
    if (!p) return;
    if (!low_block(p)) {
        if ((char *)p >= rbase && (char *)p < rtop) fprintf(stderr, "host: free of %p, not a live block\n", p);
        return;
    }
    struct hdr *h = (struct hdr *)p - 1;
    pthread_mutex_lock(&lowlock);
    h->magic = MAGIC_FREE;
    *(void **)p = freel[h->cls];
    freel[h->cls] = p;
    pthread_mutex_unlock(&lowlock);
}

void *new(uint32_t n)                          /* EntryPoint "new": operator new */
{
    void *p = low_alloc(n);
    if (!p) host_die("operator new failed", NULL);
    return p;
}
void delete(void *p) { low_free(p); }
void deleteSized(void *p, uint32_t n) { low_free(p); }
void DeleteArray(void *p) { low_free(p); }
void DeleteArraySized(void *p, uint32_t n) { low_free(p); }
void *AllocateMemory(uint32_t n) { return low_alloc(n); }
void free(void *p) { low_free(p); }            /* the program's free: only host memory reaches it */
void *LocalFree(void *p) { low_free(p); return NULL; }

__attribute__((optimize("no-tree-loop-distribute-patterns")))
void *memmove(void *dst, const void *src, size_t len)
{
    uint32_t n = (uint32_t)len;                  /* the program passes a 32-bit uint */
    unsigned char *d = dst;
    const unsigned char *s = src;
    if (d < s) for (uint32_t i = 0; i < n; i++) d[i] = s[i];
    else for (uint32_t i = n; i > 0; i--) d[i - 1] = s[i - 1];
    return dst;
}

/* ---- EncodePointer: a token is 2*index+1 below 65536, which is never a valid address ---- */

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
    pthread_mutex_lock(&enclock);
    if (v < 2 * NENC && (v & 1) && (int)(v / 2) < nenc) p = enc[v / 2];
    pthread_mutex_unlock(&enclock);
    return p;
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
    uint32_t vt = obj ? U32(obj, 0) : 0;
    return vt ? (int)U32(PTR(vt), 4 * slot) : 0;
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
    memcpy(d, s, n * 2);
    return d;
}

size_t utf16_to_utf8(const wchar *s, size_t n, char *out, size_t cap, size_t *done)
{
    size_t need = 0, fits = 1;
    if (done) *done = 0;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000)
            c = 0xFFFD;
        int k = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        fits = fits && out && need + k <= cap;
        if (fits) {
            char *o = out + need;
            if (k == 1) o[0] = (char)c;
            else {
                o[0] = (char)((0xF00 >> k) | (c >> (6 * (k - 1))));
                for (int j = 1; j < k; j++) o[j] = (char)(0x80 | ((c >> (6 * (k - 1 - j))) & 63));
            }
            if (done) *done = need + k;
        }
        need += k;
    }
    return need;
}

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
            if (out && n + 2 <= cap) out[n] = 0xD800 + ((c - 0x10000) >> 10), out[n + 1] = 0xDC00 + (c & 0x3FF);
            n += 2;
        } else {
            if (out && n < cap) out[n] = (wchar)c;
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
    utf8_to_utf16(s, w, n);
    return w;
}

char *wtoutf8(const wchar *s, char *buf, size_t n)
{
    size_t k = 0;
    if (!n) return buf;
    utf16_to_utf8(s, wlen(s), buf, n - 1, &k);
    buf[k] = 0;
    return buf;
}

char *wtoutf8_alloc(const wchar *s)
{
    size_t n = utf16_to_utf8(s, wlen(s), NULL, 0, NULL);
    char *b = low_alloc(n + 1);
    utf16_to_utf8(s, wlen(s), b, n, NULL);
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
    if (!w || cw == 0 || cw < -1 || cb < 0) { last_error = 87; return 0; }
    size_t n = cw == -1 ? wlen(w) + 1 : (size_t)cw;
    size_t need = utf16_to_utf8(w, n, cb ? out : NULL, (size_t)cb, NULL);
    if (useddef) *useddef = 0;
    if (cb && need > (size_t)cb) { last_error = 122; return 0; }
    return (int)need;
}

/* a critical section (24 bytes) holds at +0 a 4-byte pointer to a recursive mutex */
static pthread_mutex_t cslock = PTHREAD_MUTEX_INITIALIZER;

static pthread_mutex_t *cs_mutex(void *cs, int create)
{
    if (!U32(cs, 0) && create) {
        pthread_mutex_lock(&cslock);
        if (!U32(cs, 0)) {
            pthread_mutex_t *m = low_alloc(sizeof *m);
            pthread_mutexattr_t a;
            pthread_mutexattr_init(&a);
            pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE);
            pthread_mutex_init(m, &a);
            U32(cs, 0) = (uint32_t)P(m);
        }
        pthread_mutex_unlock(&cslock);
    }
    return PTR(U32(cs, 0));
}

int InitializeCriticalSectionAndSpinCount(void *cs, uint32_t spin)
{
    memset(cs, 0, 24);
    return cs_mutex(cs, 1) != NULL;
}
void EnterCriticalSection(void *cs) { pthread_mutex_lock(cs_mutex(cs, 1)); }
void LeaveCriticalSection(void *cs) { if (cs_mutex(cs, 0)) pthread_mutex_unlock(cs_mutex(cs, 0)); }
void DeleteCriticalSection(void *cs)
{
    pthread_mutex_t *m = cs_mutex(cs, 0);
    if (m) pthread_mutex_destroy(m), low_free(m);
    U32(cs, 0) = 0;
}

/* handles: low-memory records for events and named mutexes */
#define HMAGIC 0x48414E44u
enum { H_MUTEX = 1, H_EVENT };
struct hobj { uint32_t magic, kind; int fd, manual, signaled; pthread_mutex_t m; pthread_cond_t c; };

static struct hobj *hget(void *h)
{
    struct hobj *o = h;
    if (low_block(h) && o->magic == HMAGIC) return o;
    last_error = 6;                              /* ERROR_INVALID_HANDLE */
    return NULL;
}

void *event_create(int manual, int initial)
{
    struct hobj *o = low_alloc(sizeof *o);
    pthread_condattr_t a;
    *o = (struct hobj){ HMAGIC, H_EVENT, -1, manual != 0, initial != 0 };
    pthread_mutex_init(&o->m, NULL);
    pthread_condattr_init(&a);
    pthread_condattr_setclock(&a, CLOCK_MONOTONIC);
    pthread_cond_init(&o->c, &a);
    return o;
}

int SetEvent(void *h)
{
    struct hobj *o = hget(h);
    if (!o || o->kind != H_EVENT) return 0;
    pthread_mutex_lock(&o->m);
    o->signaled = 1;
    if (o->manual) pthread_cond_broadcast(&o->c); else pthread_cond_signal(&o->c);
    pthread_mutex_unlock(&o->m);
    return 1;
}

uint32_t WaitForSingleObject(void *h, uint32_t ms)
{
    struct hobj *o = hget(h);
    struct timespec end;
    if (!o) return 0xFFFFFFFFu;                  /* WAIT_FAILED */
    if (o->kind != H_EVENT) return 0;
    clock_gettime(CLOCK_MONOTONIC, &end);
    end.tv_sec += ms / 1000 + (end.tv_nsec + (long)(ms % 1000) * 1000000) / 1000000000;
    end.tv_nsec = (end.tv_nsec + (long)(ms % 1000) * 1000000) % 1000000000;
    pthread_mutex_lock(&o->m);
    while (!o->signaled) {
        if (ms == 0xFFFFFFFFu) pthread_cond_wait(&o->c, &o->m);
        else if (pthread_cond_timedwait(&o->c, &o->m, &end) == ETIMEDOUT) break;
    }
    int got = o->signaled;
    if (!o->manual) o->signaled = 0;
    pthread_mutex_unlock(&o->m);
    return got ? 0 : 258;                        /* WAIT_OBJECT_0, WAIT_TIMEOUT */
}

/* a named mutex other processes see: an flock'ed file named after it in the temp directory */
void *CreateMutexW(void *sa, int initialOwner, const wchar *name)
{
    char n[200], path[PATH_MAX];
    const char *tmp = getenv("TMPDIR");
    struct hobj *o = low_alloc(sizeof *o);
    *o = (struct hobj){ HMAGIC, H_MUTEX, -1 };
    last_error = 0;
    if (!name) return o;
    for (char *c = wtoutf8(name, n, sizeof n); *c; c++)
        if (!(*c == '.' || *c == '-' || (*c >= '0' && *c <= '9') || ((*c | 32) >= 'a' && (*c | 32) <= 'z'))) *c = '_';
    snprintf(path, sizeof path, "%s/%s.mutex", tmp && *tmp ? tmp : "/tmp", n);
    if ((o->fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666)) < 0) {
        last_error = errno == EACCES ? 5 : 3;
        low_free(o);
        return NULL;
    }
    if (flock(o->fd, LOCK_EX | LOCK_NB)) last_error = 183;   /* ERROR_ALREADY_EXISTS */
    return o;
}

int CloseHandle(void *h)
{
    struct hobj *o = hget(h);
    if (!o) return 0;
    if (o->fd >= 0) close(o->fd);
    if (o->kind == H_EVENT) pthread_cond_destroy(&o->c), pthread_mutex_destroy(&o->m);
    o->magic = 0;
    low_free(o);
    return 1;
}

void *GetModuleHandleW(const wchar *name) { return (void *)(uintptr_t)0x00400000; }

/* the running .exe: the first command-line argument ending in ".exe", made absolute */
uint32_t GetModuleFileNameW(void *module, wchar *buf, uint32_t size)
{
    char cmd[8192], path[PATH_MAX] = "";
    int fd = open("/proc/self/cmdline", O_RDONLY);
    ssize_t n = fd >= 0 ? read(fd, cmd, sizeof cmd - 1) : -1;
    if (fd >= 0) close(fd);
    for (ssize_t i = 0, l; n > 0 && i < n; i += l + 1) {
        cmd[n] = 0;
        l = (ssize_t)strlen(cmd + i);
        if (l <= 4 || strcasecmp(cmd + i + l - 4, ".exe")) continue;
        if (!realpath(cmd + i, path)) {
            size_t k = cmd[i] == '/' || !getcwd(path, sizeof path) ? 0 : strlen(path);
            snprintf(path + k, sizeof path - k, "%s%s", k ? "/" : "", cmd + i);
        }
        break;
    }
    if (!path[0] && readlink("/proc/self/exe", path, sizeof path - 1) < 0) path[0] = 0;
    if (!buf || !size) { last_error = 122; return 0; }
    size_t need = utf8_to_utf16(path, buf, size - 1);
    last_error = need >= size ? 122 : 0;         /* too small: cut, and the size returned */
    buf[need >= size ? size - 1 : need] = 0;
    return need >= size ? size : (uint32_t)need;
}
