/*
 * Host stand-in (part of libImpactHost.so): stands for the parts of MFC and ATL (mfc140u.dll)
 * that draw nothing: CStringW, CPtrList, CSyncObject/CEvent/CSingleLock, CStdioFile, CFileFind
 * and the CFile statics, CException and the AfxThrow functions, the module state and thread
 * object, CWinApp/CWinAppEx, CAtlComModule. File paths may use '\', which becomes '/'.
 */
#define _GNU_SOURCE
#include "core.h"
#include <errno.h>
#include <fcntl.h>
#include <glob.h>
#include <limits.h>
#include <pthread.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

/* ---- CStringW: +0 points at the text; its length and capacity (UTF-16 units) sit before it ---- */

struct shdr { int32_t len, cap; };
#define SH(t) ((struct shdr *)(t) - 1)
#define LEN(t) (SH(t)->len)
static wchar *nil;                               /* the shared empty text, never written */
static pthread_once_t nil_once = PTHREAD_ONCE_INIT;
static void nil_make(void) { nil = (wchar *)((struct shdr *)low_alloc(sizeof(struct shdr) + 2) + 1); }
static const wchar empty[1];

static wchar *text(const void *p)
{
    pthread_once(&nil_once, nil_make);
    return U32(p, 0) ? PTR(U32(p, 0)) : nil;
}

static void s_put(void *p, wchar *t, int release)    /* store t; release the old text */
{
    wchar *old = release ? text(p) : nil;
    U32(p, 0) = (uint32_t)P(t);
    if (old != nil) low_free(SH(old));
}

static wchar *s_new(const wchar *s, size_t n, size_t cap)
{
    struct shdr *h = low_alloc(sizeof *h + (cap + 1) * 2);
    *h = (struct shdr){ (int32_t)n, (int32_t)cap };
    memcpy(h + 1, s, n * 2);
    return (wchar *)(h + 1);
}

static void s_set(void *p, const wchar *s, size_t n, int release) { s_put(p, s_new(s, n, n), release); }

static void s_append(void *p, const wchar *s, size_t n)
{
    wchar *t = text(p);
    size_t len = LEN(t);
    if (!n) return;
    if (t == nil || (size_t)SH(t)->cap < len + n) {
        wchar *u = s_new(t, len, len + n > 2 * len ? len + n : 2 * len);
        if (s >= t && s <= t + len) s = u + (s - t);        /* appending (part of) itself */
        s_put(p, t = u, 1);
    }
    memmove(t + len, s, n * 2);
    LEN(t) = (int32_t)(len + n);
    t[len + n] = 0;
}

void *ConstructString(void *p) { pthread_once(&nil_once, nil_make); U32(p, 0) = (uint32_t)P(nil); return p; }
void *ConstructStringMgr(void *p, void *mgr) { return ConstructString(p); }
void *ConstructStringCopy(void *p, const void *src) { s_set(p, text(src), LEN(text(src)), 0); return p; }
/* a pointer below 64K is a string resource id, as in MFC */
void *ConstructStringW(void *p, const wchar *s)
{
    if (s && (uintptr_t)s < 65536) s = res_string((int)(uintptr_t)s);
    s_set(p, s ? s : empty, wlen(s), 0);
    return p;
}
void *ConstructStringA(void *p, const char *s)
{
    if (s && (uintptr_t)s < 65536) return ConstructStringW(p, (const wchar *)s);
    wchar *w = wfromutf8(s ? s : "");
    s_set(p, w, wlen(w), 0);
    low_free(w);
    return p;
}
void DestructString(void *p)
{
    if (text(p) != nil) low_free(SH(text(p)));
    ConstructString(p);
}

void *AssignString(void *p, const wchar *s) { s_set(p, s ? s : empty, wlen(s), 1); return p; }
void *AssignStringCopy(void *p, const void *src) { if (p != src) s_set(p, text(src), LEN(text(src)), 1); return p; }
void *AppendString(void *p, const wchar *s) { s_append(p, s, wlen(s)); return p; }
void *AppendStringS(void *p, const void *src) { s_append(p, text(src), LEN(text(src))); return p; }
void *AppendStringA(void *p, const char *s)
{
    wchar *w = wfromutf8(s ? s : "");
    s_append(p, w, wlen(w));
    low_free(w);
    return p;
}

wchar *GetString(const void *p) { return text(p); }
int StringIsEmpty(const void *p) { return LEN(text(p)) == 0; }
int StringGetLength(const void *p) { return LEN(text(p)); }

int StringCompare(const void *p, const wchar *s)
{
    const wchar *t = text(p);
    if (!s) s = empty;
    while (*t && *t == *s) t++, s++;
    return *t < *s ? -1 : *t > *s;
}

int StringFind(const void *p, const wchar *sub, int start)
{
    const wchar *t = text(p);
    int n = (int)wlen(sub);
    for (int i = start < 0 ? 0 : start; i + n <= LEN(t); i++)
        if (!memcmp(t + i, sub, (size_t)n * 2)) return i;
    return -1;
}

/* dst is a new string (constructed here), unless it is src itself */
void *StringMid(void *dst, const void *src, int first, int count)
{
    const wchar *t = text(src);
    int len = LEN(t);
    first = first < 0 ? 0 : first > len ? len : first;
    count = count < 0 ? 0 : count > len - first ? len - first : count;
    s_set(dst, t + first, (size_t)count, dst == src);
    return dst;
}
void *StringMidToEnd(void *dst, const void *src, int first) { return StringMid(dst, src, first, INT_MAX); }
void *StringRight(void *dst, const void *src, int count)
{
    int len = LEN(text(src));
    return StringMid(dst, src, count < 0 ? len : count > len ? 0 : len - count, count);
}

static int wspace(wchar c) { return c == ' ' || (c >= 9 && c <= 13); }

void *StringTrim(void *p)
{
    wchar *t = text(p);
    int a = 0, len = LEN(t);
    while (len > 0 && wspace(t[len - 1])) len--;
    while (a < len && wspace(t[a])) a++;
    if (t != nil) {
        memmove(t, t + a, (size_t)(len - a) * 2);
        LEN(t) = len - a;
        t[len - a] = 0;
    }
    return p;
}

/* the next whitespace-separated token of the string's text, cut in place as wcstok_s does;
   *ctx (a pointer-sized slot) is null to start at the beginning */
wchar *StringTokenize(void *p, wchar **ctx)
{
    static const wchar ws[] = { ' ', '\t', '\r', '\n', 0 };
    wchar *t = text(p), *c = NULL;
    if (t == nil) return NULL;
    wchar *tok = wcstok_s(ctx && *ctx >= t && *ctx <= t + LEN(t) ? *ctx : t, ws, &c);
    if (ctx) *ctx = c;
    return tok;
}

void StringConcatenate(void *dst, const wchar *t1, int n1, const wchar *t2, int n2)
{
    n1 = n1 < 0 ? 0 : n1;
    n2 = n2 < 0 ? 0 : n2;
    wchar *t = s_new(t1, (size_t)n1, (size_t)n1 + n2);
    memcpy(t + n1, t2, (size_t)n2 * 2);
    LEN(t) = n1 + n2;
    s_put(dst, t, 1);
}

void *StringGetManager(void *p)
{
    static void *mgr;
    return mgr ? mgr : (mgr = low_alloc(16));
}

wchar *GetBuffer(void *p, int min)
{
    wchar *t = text(p);
    if (t == nil || SH(t)->cap < min) s_put(p, t = s_new(t, LEN(t), min > LEN(t) ? min : LEN(t)), 1);
    return t;
}

void ReleaseBuffer(void *p, int n)
{
    wchar *t = text(p);
    if (t == nil) return;
    if (n < 0) for (n = 0; n < SH(t)->cap && t[n]; n++) ;
    LEN(t) = n = n > SH(t)->cap ? SH(t)->cap : n;
    t[n] = 0;
}

int LoadStringId(void *p, uint32_t id)
{
    const wchar *s = res_string((int)id);
    if (s) AssignString(p, s);
    return s != NULL;
}
int LoadStringResource(void *p, uint16_t id) { return LoadStringId(p, id); }

/* ---- exceptions ---- */

void AfxThrowInvalidArgException(void) { host_die("CInvalidArgException thrown", NULL); }
void AfxThrowMemoryException(void) { host_die("CMemoryException thrown", NULL); }
void AfxThrowOleException(int hr)
{
    char b[64];
    snprintf(b, sizeof b, "COleException thrown (0x%08X)", (unsigned)hr);
    host_die(b, NULL);
}
void AfxThrowArchiveException(int cause, const wchar *name)
{
    char b[300], n[200];
    snprintf(b, sizeof b, "CArchiveException thrown (cause %d, %s)", cause, wtoutf8(name, n, sizeof n));
    host_die(b, NULL);
}

/* CException: +4 auto-delete */
void *ExceptionConstruct(void *p) { U32(p, 4) = 1; return p; }
void ExceptionDelete(void *p) { if (p && (int32_t)U32(p, 4) > 0 && low_block(p)) low_free(p); }
int ExceptionReportError(void *p, uint32_t type, uint32_t msgId)
{
    fprintf(stderr, "host: an exception was reported (message %u)\n", msgId);
    return 1;
}

/* ---- CPtrList: +4 head, +8 tail, +12 count, +24 block size; a node: +0 next, +4 prev, +8 data ---- */

void *PtrListConstruct(void *p, int blockSize)
{
    memset((char *)p + 4, 0, 20);
    U32(p, 24) = (uint32_t)blockSize;
    return p;
}

void *PtrListAddTail(void *p, void *data)
{
    uint32_t *n = low_alloc(12);
    n[1] = U32(p, 8);
    n[2] = (uint32_t)P(data);
    U32(n[1] ? PTR(n[1]) : (char *)p + 4, 0) = (uint32_t)P(n);
    U32(p, 8) = (uint32_t)P(n);
    U32(p, 12)++;
    return n;
}

void *PtrListRemoveHead(void *p)
{
    uint32_t *n = PTR(U32(p, 4));
    if (!n) AfxThrowInvalidArgException();
    void *data = PTR(n[2]);
    U32(p, 4) = n[0];
    U32(n[0] ? PTR(n[0]) : (char *)p + 4, 4) = 0;     /* the next node's prev, or the tail */
    U32(p, 12)--;
    low_free(n);
    return data;
}

void PtrListRemoveAll(void *p)
{
    for (uint32_t n = U32(p, 4), next; n; n = next) next = U32(PTR(n), 0), low_free(PTR(n));
    memset((char *)p + 4, 0, 12);
}
void PtrListDestruct(void *p) { PtrListRemoveAll(p); }

/* ---- sync objects: +4 the handle; CCriticalSection keeps its critical section at +8 ---- */

void *SyncObjectConstruct(void *p, const wchar *name) { U32(p, 4) = 0; return p; }
void SyncObjectDestruct(void *p)
{
    if (U32(p, 4)) CloseHandle(PTR(U32(p, 4)));
    U32(p, 4) = 0;
}

void *EventConstruct(void *p, int initiallyOwn, int manualReset, const wchar *name, void *sa)
{
    U32(p, 4) = (uint32_t)P(event_create(manualReset, initiallyOwn));
    return p;
}
void EventDestruct(void *p) { SyncObjectDestruct(p); }

/* CSingleLock: +0 the sync object, +4 its handle (0: a critical section at +8), +8 locked */
int SingleLockLock(void *p, uint32_t timeout)
{
    if (!U32(p, 0)) return 0;
    if (!U32(p, 4)) EnterCriticalSection((char *)PTR(U32(p, 0)) + 8);
    else if (WaitForSingleObject(PTR(U32(p, 4)), timeout) != 0) return 0;
    return U32(p, 8) = 1;
}

int SingleLockUnlock(void *p)
{
    if (U32(p, 8) && !U32(p, 4)) LeaveCriticalSection((char *)PTR(U32(p, 0)) + 8);
    U32(p, 8) = 0;
    return 1;
}

void *SingleLockConstruct(void *p, void *obj, int initialLock)
{
    U32(p, 0) = (uint32_t)P(obj);
    U32(p, 4) = obj ? U32(obj, 4) : 0;
    U32(p, 8) = 0;
    if (initialLock) SingleLockLock(p, 0xFFFFFFFFu);
    return p;
}

/* ---- files ---- */

static char *upath(const wchar *w, char *buf)
{
    wtoutf8(w, buf, PATH_MAX);
    for (char *c = buf; *c; c++) if (*c == '\\') *c = '/';
    return buf;
}

/* CStdioFile: +4 the file descriptor (-1 closed), +8 open, +12 the file name (CStringW) */
void *StdioFileConstruct(void *p)
{
    memset((char *)p + 4, 0, 28);
    U32(p, 4) = 0xFFFFFFFFu;
    return ConstructString((char *)p + 12), p;
}

void StdioFileClose(void *p)
{
    if (U32(p, 8)) close((int)U32(p, 4));
    U32(p, 4) = 0xFFFFFFFFu;
    U32(p, 8) = 0;
}
void StdioFileDestruct(void *p) { StdioFileClose(p); DestructString((char *)p + 12); }

/* modeWrite 1, modeReadWrite 2, modeCreate 0x1000, modeNoTruncate 0x2000 (append), typeText 0x4000 */
int StdioFileOpen(void *p, const wchar *path, uint32_t flags)
{
    char f[PATH_MAX];
    int of = ((flags & 3) == 1 ? O_WRONLY : (flags & 3) == 2 ? O_RDWR : O_RDONLY) | O_CLOEXEC;
    if (flags & 0x1000) of |= O_CREAT | (flags & 0x2000 ? 0 : O_TRUNC);
    if ((flags & 0x2000) && (flags & 3)) of |= O_APPEND;
    StdioFileClose(p);
    int fd = open(upath(path, f), of, 0666);
    if (fd < 0) { host_set_last_error(errno == ENOENT ? 2 : errno == EACCES ? 5 : 31); return 0; }
    U32(p, 4) = (uint32_t)fd;
    U32(p, 8) = 1;
    AssignString((char *)p + 12, path);
    return 1;
}

void StdioFileWriteString(void *p, const wchar *s)         /* UTF-8, written at once */
{
    if (!U32(p, 8) || !s) return;
    char *u = wtoutf8_alloc(s);
    for (size_t n = strlen(u), off = 0; off < n;) {
        ssize_t k = write((int)U32(p, 4), u + off, n - off);
        if (k > 0) off += (size_t)k;
        else if (errno != EINTR) break;
    }
    low_free(u);
}

/* CFileFind: +4 a record: count, current index, then the 4-byte path pointers */
void *FileFindConstruct(void *p) { memset((char *)p + 4, 0, 28); return p; }

void FileFindClose(void *p)
{
    uint32_t *r = PTR(U32(p, 4));
    for (uint32_t i = 0; r && i < r[0]; i++) low_free(PTR(r[2 + i]));
    low_free(r);
    U32(p, 4) = 0;
}
void FileFindDestruct(void *p) { FileFindClose(p); }

int FileFindFindFile(void *p, const wchar *pattern, uint32_t flags)
{
    char pat[PATH_MAX];
    glob_t g;
    FileFindClose(p);
    size_t l = strlen(pattern ? upath(pattern, pat) : strcpy(pat, "*"));
    if (l >= 3 && !strcmp(pat + l - 3, "*.*")) pat[l - 2] = 0;  /* "*.*" is every file */
    if (glob(pat, 0, NULL, &g)) { host_set_last_error(2); return 0; }
    uint32_t *r = low_alloc(8 + 4 * g.gl_pathc);
    r[0] = (uint32_t)g.gl_pathc;
    r[1] = 0xFFFFFFFFu;
    for (size_t i = 0; i < g.gl_pathc; i++) r[2 + i] = (uint32_t)P(wfromutf8(g.gl_pathv[i]));
    globfree(&g);
    U32(p, 4) = (uint32_t)P(r);
    return 1;
}

int FileFindNextFile(void *p)                    /* moves on; nonzero while more files follow */
{
    uint32_t *r = PTR(U32(p, 4));
    if (!r || r[1] + 1 >= r[0]) return 0;
    return ++r[1] + 1 < r[0];
}

void *FileFindGetFilePath(void *p, void *out)
{
    uint32_t *r = PTR(U32(p, 4));
    return ConstructStringW(out, r && r[1] < r[0] ? PTR(r[2 + r[1]]) : empty);
}

/* CFileStatus: +0 ctime, +8 mtime, +16 atime (64-bit), +24 size, +32 attribute byte */
int FileGetStatus(const wchar *path, void *st, void *tm)
{
    char f[PATH_MAX];
    struct stat s;
    if (stat(upath(path, f), &s)) return 0;
    int64_t v[4] = { s.st_ctime, s.st_mtime, s.st_atime, s.st_size };
    memcpy(st, v, 32);
    *((uint8_t *)st + 32) = (S_ISDIR(s.st_mode) ? 0x10 : 0) | (access(f, W_OK) ? 0x01 : 0);
    return 1;
}

/* MFC throws a CFileException on failure; the stand-in reports it and goes on */
void FileRename(const wchar *from, const wchar *to, void *tm)
{
    char a[PATH_MAX], b[PATH_MAX];
    if (rename(upath(from, a), upath(to, b))) fprintf(stderr, "host: CFile::Rename %s: %s\n", a, strerror(errno));
}
void FileRemove(const wchar *path, void *tm)
{
    char a[PATH_MAX];
    if (unlink(upath(path, a))) fprintf(stderr, "host: CFile::Remove %s: %s\n", a, strerror(errno));
}

/* ---- module state (+4 the application), thread, application ---- */

static uint32_t *modstate, *thread;
static wchar *registry_key;
static pthread_once_t app_once = PTHREAD_ONCE_INIT;
static void app_init(void) { modstate = low_alloc(64); thread = low_alloc(64); }
void *AfxGetModuleState(void) { pthread_once(&app_once, app_init); return modstate; }
void *AfxGetThread(void) { pthread_once(&app_once, app_init); return thread; }

void *WinAppExConstruct(void *p, int resourceSmartUpdate)
{
    memset((char *)p + 4, 0, 284);
    U32(AfxGetModuleState(), 4) = (uint32_t)P(p);
    return p;
}
void WinAppExDestruct(void *p)
{
    if (U32(AfxGetModuleState(), 4) == (uint32_t)P(p)) U32(modstate, 4) = 0;
    low_free(registry_key);
    registry_key = NULL;
}
int WinAppInitInstance(void *p) { return 1; }
void WinAppCleanup(void *p) { }
void SetRegistryKey(void *p, const wchar *company) { low_free(registry_key); registry_key = wdup(company); }
void AfxEnableControlContainer(void *mgr) { }
void *ComModuleConstruct(void *p) { return p; }
void ComModuleTerm(void *p) { }
void ComModuleDestruct(void *p) { }
