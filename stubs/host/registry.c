/*
 * Host stand-in (part of libImpactHost.so): stands for the Windows registry (ADVAPI32), kept in
 * the text file named by IMPACTOPC_REGISTRY (default "registry.txt" in the current directory),
 * one value a line:  KEY\PATH <TAB> ValueName <TAB> type <TAB> data
 * The path starts with its root (HKEY_CURRENT_USER, ...). REG_SZ and REG_EXPAND_SZ data is text
 * (a backslash, tab, CR, LF in a name or text written \\ \t \r \n), REG_DWORD and REG_QWORD
 * decimal, other types (REG_BINARY or a number) hex. Every call reads the file and every change
 * rewrites it, under flock, so another process sees the changes at once.
 */
#define _GNU_SOURCE
#include "core.h"
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <unistd.h>

#define KEYMAX 1024
#define HKMAGIC 0x484B4559u
struct hkey { uint32_t magic; char path[KEYMAX]; };      /* an HKEY other than a root */
struct ent { char *key, *name, *type, *data; };
struct reg { int fd, n; char *buf; struct ent *e; };

static const char *roots[] = { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS" };
static const char *tnames[] = { "", "REG_SZ", "REG_EXPAND_SZ", "REG_BINARY", "REG_DWORD", "", "", "", "", "", "", "REG_QWORD" };

static const char *reg_file(void)
{
    const char *f = getenv("IMPACTOPC_REGISTRY");
    return f && *f ? f : "registry.txt";
}

static void unescape(char *s)
{
    for (char *d = s;; s++, d++) {
        if (*s == '\\' && s[1]) s++, *d = *s == 't' ? '\t' : *s == 'n' ? '\n' : *s == 'r' ? '\r' : *s;
        else if (!(*d = *s)) return;
    }
}

static char *escape(char *d, const char *s)
{
    for (; *s; s++) {
        const char *x = strchr("\\\t\n\r", *s);
        if (x) *d++ = '\\', *d++ = "\\tnr"[x - "\\\t\n\r"]; else *d++ = *s;
    }
    return d;
}

/* the whole file, read under a shared lock, or an exclusive one to change it; then reg_done */
static int reg_load(struct reg *r, int write)
{
    struct stat st;
    memset(r, 0, sizeof *r);
    r->fd = open(reg_file(), write ? O_RDWR | O_CREAT | O_CLOEXEC : O_RDONLY | O_CLOEXEC, 0644);
    if (r->fd < 0) return write ? -1 : 0;
    flock(r->fd, write ? LOCK_EX : LOCK_SH);
    fstat(r->fd, &st);
    r->buf = low_alloc((size_t)st.st_size + 1);
    ssize_t got = 0, k;
    while (got < st.st_size && (k = pread(r->fd, r->buf + got, st.st_size - got, got)) > 0) got += k;
    int lines = 2;
    for (char *c = r->buf; *c; c++) lines += *c == '\n';
    r->e = low_alloc(sizeof *r->e * lines);      /* one spare for reg_put */
    for (char *line = r->buf, *next; line && *line; line = next) {
        if ((next = strchr(line, '\n'))) *next++ = 0;
        char *f[4] = { line, NULL, NULL, NULL };
        for (int i = 1; i < 4 && f[i - 1]; i++)
            if ((f[i] = strchr(f[i - 1], '\t'))) *f[i]++ = 0;
        if (!f[3] || !*line) continue;
        f[3][strcspn(f[3], "\r")] = 0;
        unescape(f[1]);
        unescape(f[3]);
        r->e[r->n++] = (struct ent){ f[0], f[1], f[2], f[3] };
    }
    return 0;
}

static void reg_done(struct reg *r)
{
    if (r->fd >= 0) close(r->fd);
    low_free(r->buf);
    low_free(r->e);
}

static void reg_store(struct reg *r)
{
    size_t n = 1;
    for (int i = 0; i < r->n; i++)
        if (r->e[i].key) n += strlen(r->e[i].key) + strlen(r->e[i].type) + 2 * (strlen(r->e[i].name) + strlen(r->e[i].data)) + 4;
    char *out = low_alloc(n), *d = out;
    for (struct ent *e = r->e; e < r->e + r->n; e++) {
        if (!e->key) continue;
        d += sprintf(d, "%s\t", e->key);
        d = escape(d, e->name);
        d += sprintf(d, "\t%s\t", e->type);
        d = escape(d, e->data);
        *d++ = '\n';
    }
    if (ftruncate(r->fd, 0) || pwrite(r->fd, out, d - out, 0) != d - out) fprintf(stderr, "host: cannot write %s\n", reg_file());
    low_free(out);
}

static int reg_find(struct reg *r, const char *key, const char *name)
{
    for (int i = 0; i < r->n; i++)
        if (r->e[i].key && !strcasecmp(r->e[i].key, key) && !strcasecmp(r->e[i].name, name)) return i;
    return -1;
}

int reg_put(const char *key, const char *name, const char *type, const char *data)
{
    struct reg r;
    if (reg_load(&r, 1) < 0) return 5;
    int i = reg_find(&r, key, name);
    r.e[i < 0 ? r.n++ : i] = (struct ent){ (char *)key, (char *)name, (char *)type, (char *)data };
    reg_store(&r);
    reg_done(&r);
    return 0;
}

int reg_remove(const char *key, const char *name)
{
    struct reg r;
    if (reg_load(&r, 1) < 0) return 2;
    int i = reg_find(&r, key, name);
    if (i >= 0) r.e[i].key = NULL, reg_store(&r);
    reg_done(&r);
    return i >= 0 ? 0 : 2;
}

/* the full path of a handle (a root or a record) and a subkey; 0 for a bad handle */
static int key_path(void *hk, const wchar *sub, char *out)
{
    uint32_t h = (uint32_t)(uintptr_t)hk;
    struct hkey *k = hk;
    char s[KEYMAX], *d, *save;
    if (h >= 0x80000000u && h <= 0x80000003u) strcpy(out, roots[h - 0x80000000u]);
    else if (low_block(k) && k->magic == HKMAGIC) strcpy(out, k->path);
    else return 0;
    d = out + strlen(out);
    for (char *p = strtok_r(wtoutf8(sub, s, sizeof s), "\\", &save); p; p = strtok_r(NULL, "\\", &save))
        if (d - out + strlen(p) + 2 < KEYMAX) d += sprintf(d, "\\%s", p);
    return 1;
}

/* a key exists if it is a root, is under HKEY_CURRENT_USER\Software, or holds values or subkeys */
static int key_exists(const char *path)
{
    size_t l = strlen(path);
    struct reg r;
    int found = !strchr(path, '\\') ||
                (!strncasecmp(path, "HKEY_CURRENT_USER\\Software", 26) && (!path[26] || path[26] == '\\'));
    reg_load(&r, 0);
    for (int i = 0; i < r.n && !found; i++)
        found = !strncasecmp(r.e[i].key, path, l) && (!r.e[i].key[l] || r.e[i].key[l] == '\\');
    reg_done(&r);
    return found;
}

/* *out is a pointer-sized slot */
int RegOpenKeyExW(void *hKey, const wchar *sub, uint32_t opts, uint32_t sam, void **out)
{
    char path[KEYMAX];
    if (!out) return 87;
    *out = NULL;
    if (!key_path(hKey, sub, path)) return 6;
    if (!key_exists(path)) return 2;
    struct hkey *k = low_alloc(sizeof *k);
    k->magic = HKMAGIC;
    strcpy(k->path, path);
    *out = k;
    return 0;
}

int RegCloseKey(void *hKey)
{
    struct hkey *k = hKey;
    uint32_t h = (uint32_t)(uintptr_t)hKey;
    if (low_block(k) && k->magic == HKMAGIC) k->magic = 0, low_free(k);
    else if (h < 0x80000000u || h > 0x80000003u) return 6;
    return 0;
}

/* the value's bytes as Windows gives them (written only if they fit in cap); returns their size */
static size_t value_bytes(uint32_t type, const char *data, unsigned char *out, size_t cap)
{
    if (type == 1 || type == 2) {
        size_t n = utf8_to_utf16(data, NULL, 0);
        if (out && cap >= (n + 1) * 2) utf8_to_utf16(data, (wchar *)out, n), ((wchar *)out)[n] = 0;
        return (n + 1) * 2;
    }
    if (type == 4 || type == 11) {
        unsigned long long v = strtoull(data, NULL, 10);
        size_t n = type == 4 ? 4 : 8;
        if (out && cap >= n) memcpy(out, &v, n);
        return n;
    }
    size_t n = strlen(data) / 2;
    for (size_t i = 0; out && cap >= n && i < n; i++) {
        unsigned v;
        sscanf(data + 2 * i, "%2x", &v);
        out[i] = (unsigned char)v;
    }
    return n;
}

int RegQueryValueExW(void *hKey, const wchar *name, uint32_t *reserved, uint32_t *type, unsigned char *data, uint32_t *size)
{
    char path[KEYMAX], n[512];
    struct reg r;
    int rc = 2;
    if (!key_path(hKey, NULL, path)) return 6;
    if (data && !size) return 87;
    reg_load(&r, 0);
    int i = reg_find(&r, path, wtoutf8(name, n, sizeof n));
    if (i >= 0) {
        uint32_t t = 0;
        while (t < 12 && strcmp(r.e[i].type, tnames[t])) t++;
        if (t == 12) t = (uint32_t)strtoul(r.e[i].type, NULL, 0);
        size_t need = value_bytes(t, r.e[i].data, NULL, 0);
        rc = data && *size < need ? 234 : 0;     /* ERROR_MORE_DATA */
        if (data && !rc) value_bytes(t, r.e[i].data, data, *size);
        if (type) *type = t;
        if (size) *size = (uint32_t)need;
    }
    reg_done(&r);
    return rc;
}

int RegSetValueExW(void *hKey, const wchar *name, uint32_t reserved, uint32_t type, const unsigned char *data, uint32_t size)
{
    char path[KEYMAX], n[512], tn[16], *text;
    if (!key_path(hKey, NULL, path)) return 6;
    if (type < 12 && *tnames[type]) strcpy(tn, tnames[type]);
    else snprintf(tn, sizeof tn, "%u", type);
    if (type == 1 || type == 2) {
        const wchar *w = (const wchar *)data;
        size_t len = 0, k;
        while (w && len < size / 2 && w[len]) len++;
        text = low_alloc((k = utf16_to_utf8(w, len, NULL, 0, NULL)) + 1);
        utf16_to_utf8(w, len, text, k, NULL);
    } else if ((type == 4 && size >= 4) || (type == 11 && size >= 8)) {
        unsigned long long v = 0;
        memcpy(&v, data, type == 4 ? 4 : 8);
        sprintf(text = low_alloc(24), "%llu", v);
    } else {
        text = low_alloc(2 * (size_t)size + 1);
        for (uint32_t i = 0; i < size; i++) sprintf(text + 2 * i, "%02x", data[i]);
    }
    int rc = reg_put(path, wtoutf8(name, n, sizeof n), tn, text);
    low_free(text);
    return rc;
}

int RegDeleteValueW(void *hKey, const wchar *name)
{
    char path[KEYMAX], n[512];
    return key_path(hKey, NULL, path) ? reg_remove(path, wtoutf8(name, n, sizeof n)) : 6;
}
