/* Host stand-in: what core.c, crt.c, mfc.c, registry.c and toolkit.c share beyond host.h. */
#ifndef IMPACT_HOST_CORE_H
#define IMPACT_HOST_CORE_H
#include "host.h"

#define U32(p, off) (*(uint32_t *)((char *)(p) + (off)))
#define SIG(argc, ret) ((argc) * 3 + (ret))

#pragma GCC visibility push(hidden)          /* not exported from the library */
__attribute__((noreturn)) void host_die(const char *what, const char *detail);  /* print, abort */
int low_block(const void *p);                 /* 1 if p starts a live low_alloc block */
/* n UTF-16 units to UTF-8: writes whole characters while they fit in cap, *done = bytes written;
   returns the bytes the whole text needs */
size_t utf16_to_utf8(const wchar *s, size_t n, char *out, size_t cap, size_t *done);
size_t utf8_to_utf16(const char *s, wchar *out, size_t cap);   /* units needed, no NUL */
char *wtoutf8_alloc(const wchar *s);          /* low_alloc'ed UTF-8 copy */
void *event_create(int manual, int initial);
int reg_put(const char *key, const char *name, const char *type, const char *data);
int reg_remove(const char *key, const char *name);
#pragma GCC visibility pop

/* exports used inside the host */
int CloseHandle(void *h);
uint32_t WaitForSingleObject(void *h, uint32_t ms);
void EnterCriticalSection(void *cs);
void LeaveCriticalSection(void *cs);
wchar *wcstok_s(wchar *s, const wchar *delim, wchar **ctx);
void VariantInit(void *v);
int VariantClear(void *v);
#endif
