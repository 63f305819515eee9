/*
 * Host stand-in (part of libImpactHost.so): stands for the OPC server toolkit (OPCToolkit.dll,
 * the CTK* classes). One server per process: its CLSID, name, description, state and the
 * program's callback; items, the browser's elements, registration in the registry. There is no
 * COM and no OPC client: the console's `opc ...` lines play the client (toolkit_console), calling
 * the callback and the browser through their vtables and printing the answers.
 */
#define _GNU_SOURCE
#include "core.h"
#include <stdio.h>
#include <string.h>

static struct {
    void *cb, *browser, *updated;
    uint8_t clsid[16];
    int initialized, phase, state, connected;   /* phase: 0 not started, 1 started, 2 stopped */
    char name[256], desc[512];
} tk;

static struct elem { char *name, *id; int leaf; } *els;   /* what the browser added */
static int nels, capels;

static void log_w(const wchar *text)             /* the callback's LogMessage */
{
    wchar *w = wdup(text);
    if (tk.cb && w) vcall(tk.cb, 6, SIG(2, 0), P(w), 0, 0, 0);
    low_free(w);
}
static void log_a(const char *msg) { wchar *w = wfromutf8(msg); log_w(w); low_free(w); }

void *TKAlloc(uint32_t n) { return low_alloc(n); }
void TKFree(void *p) { low_free(p); }

/* ---- the server interface (its 64 bytes of storage are not needed) ---- */

int ServerInterfaceInitialize(void *p, void *inst, const void *clsid, const wchar *name, int flags,
                              uint8_t *r1, uint8_t *r2, uint32_t rate)
{
    if (!clsid || !name) return (int)0x80070057;  /* E_INVALIDARG */
    memcpy(tk.clsid, clsid, 16);
    wtoutf8(name, tk.name, sizeof tk.name);
    tk.initialized = 1;
    return 0;
}

int ServerInterfaceSetDescription(void *p, const wchar *text) { wtoutf8(text, tk.desc, sizeof tk.desc); return 0; }
void ServerInterfaceSetCallback(void *p, void *cb) { tk.cb = cb; }

/* HKEY_CLASSES_ROOT\CLSID\{GUID} and HKEY_CLASSES_ROOT\<name>\CLSID */
static void reg_keys(char *guid, char *k1, char *k2)
{
    const uint8_t *g = tk.clsid;
    uint32_t d1;
    uint16_t d2, d3;
    memcpy(&d1, g, 4), memcpy(&d2, g + 4, 2), memcpy(&d3, g + 6, 2);
    sprintf(guid, "{%08X-%04X-%04X-%02X%02X-%02X%02X%02X%02X%02X%02X}", d1, d2, d3, g[8], g[9], g[10], g[11], g[12], g[13], g[14], g[15]);
    sprintf(k1, "HKEY_CLASSES_ROOT\\CLSID\\%s", guid);
    sprintf(k2, "HKEY_CLASSES_ROOT\\%s\\CLSID", tk.name);
}

int ServerInterfaceRegister(void *p, int flags)
{
    char guid[40], k1[80], k2[300];
    if (!tk.initialized) return (int)0x8000FFFF; /* E_UNEXPECTED */
    reg_keys(guid, k1, k2);
    int rc = reg_put(k1, "", "REG_SZ", tk.desc);
    if (!rc) rc = reg_put(k2, "", "REG_SZ", guid);
    if (rc) return (int)(0x80070000u | (uint32_t)rc);
    log_a("Server registered");
    return 0;
}

int ServerInterfaceUnregister(void *p)
{
    char guid[40], k1[80], k2[300];
    if (!tk.initialized) return (int)0x8000FFFF;
    reg_keys(guid, k1, k2);
    reg_remove(k1, "");
    reg_remove(k2, "");
    log_a("Server unregistered");
    return 0;
}

int ServerInterfaceStart(void *p) { tk.phase = 1; log_a("Server started"); return 0; }
int ServerInterfaceStop(void *p) { tk.phase = 2; log_a("Server stopped"); return 0; }
int ServerInterfaceSetState(void *p, int state) { tk.state = state; return 0; }
int ServerInterfaceLogEvent(void *p, int type, uint32_t id, const wchar *text, uint32_t n)
{
    log_w(text);
    return 0;
}

/* the client lets go of its browser (deleted through the vtable); the callback is forgotten */
void ServerInterfaceShutdown(void *p)
{
    if (tk.browser) vcall(tk.browser, 4, SIG(1, 0), 0, 0, 0, 0);
    tk.browser = tk.cb = NULL;
    if (tk.phase == 1) tk.phase = 2;
}

int ServerInterfaceGetValue(void *p, int which, void *var)    /* 1: the state, VT_I4 */
{
    VariantClear(var);
    if (which == 1) *(uint16_t *)var = 3, U32(var, 8) = (uint32_t)tk.state;
    return 0;
}

/* ---- items: +4 item ID, +16 VARIANT, +32 quality, +36 FILETIME ---- */

void *TKItemConstruct(void *p) { memset(p, 0, 48); VariantInit((char *)p + 16); return p; }
void TKItemDestruct(void *p)
{
    VariantClear((char *)p + 16);
    low_free(PTR(U32(p, 4)));
    U32(p, 4) = 0;
}
int TKItemUpdate(void *item) { tk.updated = item; return 0; }
int TKItemQuery(void *item) { return tk.cb ? vcall(tk.cb, 2, SIG(2, 1), P(item), 0, 0, 0) : (int)0x80004005; }

/* ---- browser and callback bases ---- */

void *BrowserConstruct(void *p) { memset((char *)p + 4, 0, 16); return p; }
void BrowserDestruct(void *p) { if (tk.browser == p) tk.browser = NULL; }

static char *dup8(const wchar *w) { return w ? wtoutf8_alloc(w) : NULL; }

int BrowserAddElement(void *browser, const wchar *name, const wchar *itemID, int isLeaf)
{
    if (nels == capels) {
        struct elem *n = low_alloc(sizeof *n * (capels = capels ? 2 * capels : 32));
        if (nels) memcpy(n, els, sizeof *n * nels);
        low_free(els);
        els = n;
    }
    els[nels++] = (struct elem){ dup8(name), dup8(itemID), isLeaf };
    return 0;
}

void *CallbackConstruct(void *p) { memset((char *)p + 4, 0, 24); return p; }
void CallbackDestruct(void *p) { if (tk.cb == p) tk.cb = tk.browser = NULL; }

/* ---- the console plays the OPC client ---- */

void toolkit_print_state(void)
{
    static const char *st[] = { "started", "running", "failed", "no configuration", "suspended", "test" };
    printf("server: %s\n", tk.phase == 0 ? "not started" : tk.phase == 2 ? "stopped" :
           tk.state >= 0 && tk.state <= 5 ? st[tk.state] : "started");
    fflush(stdout);
}

static char *value_text(const char *v, char *b, size_t n)       /* a VARIANT's value */
{
    const char *x = v + 8;
    char t[1024];
    switch (*(const uint16_t *)v) {
    case 0: return strcpy(b, "(empty)");
    case 3: snprintf(b, n, "%d", *(const int32_t *)x); break;
    case 5: snprintf(b, n, "%g", *(const double *)x); break;
    case 8: snprintf(b, n, "%s", wtoutf8(PTR(*(const uint32_t *)x), t, sizeof t)); break;
    case 11: return strcpy(b, *(const int16_t *)x ? "true" : "false");
    default: snprintf(b, n, "(vt %u)", *(const uint16_t *)v);
    }
    return b;
}

static int have_browser(void)                    /* made on first use, kept until shutdown */
{
    if (!tk.browser && (tk.browser = PTR(vcall(tk.cb, 3, SIG(1, 2), 0, 0, 0, 0))))
        printf("opc: browser: organization=%d\n", vcall(tk.browser, 0, SIG(1, 1), 0, 0, 0, 0));
    if (!tk.browser) printf("opc: no browser\n");
    return tk.browser != NULL;
}

static void command(const char *cmd, char *arg)
{
    char x[1100] = "", b[1024];
    int hr = 0, list = -1;
    snprintf(b, sizeof b, "|%s|", cmd);
    if (strstr("|browse|flat|down|up|itemid|", b) && !have_browser()) return;
    void *br = tk.browser;
    wchar *w = wfromutf8(arg);
    uint32_t *out = low_alloc(8);                /* a 4-byte (or pointer-sized) answer slot */
    if (!strcmp(cmd, "validate")) {              /* _VALIDATION_INFO: +0 VARTYPE, +2 access */
        wchar *path = wfromutf8("");
        hr = vcall(tk.cb, 0, SIG(5, 1), P(path), P(w), 0, P(out));
        snprintf(x, sizeof x, " vt=%u access=%d", *(uint16_t *)out, (int)U32(out, 2));
        low_free(path);
    } else if (!strcmp(cmd, "read")) {
        char *item = TKItemConstruct(low_alloc(48));
        U32(item, 4) = (uint32_t)P(wdup(w));
        out[0] = (uint32_t)P(item);              /* an array of one item */
        vcall(tk.cb, 1, SIG(4, 0), P(out), 1, 1000, 0);
        hr = TKItemQuery(item);
        snprintf(x, sizeof x, " vt=%u value=%s quality=0x%04X", *(uint16_t *)(item + 16),
                 value_text(item + 16, b, sizeof b), *(uint16_t *)(item + 32));
        vcall(tk.cb, 7, SIG(3, 0), P(out), 1, 0, 0);
        TKItemDestruct(item);
        low_free(item);
    } else if (!strcmp(cmd, "browse")) {
        hr = vcall(br, 2, SIG(2, 1), 1, 0, 0, 0);
        if (!hr) hr = vcall(br, 2, SIG(2, 1), 2, 0, 0, 0);
        list = 0;
    } else if (!strcmp(cmd, "flat")) {
        hr = vcall(br, 2, SIG(2, 1), 3, 0, 0, 0);
        list = 1;
    } else if (!strcmp(cmd, "down") || !strcmp(cmd, "up")) {
        hr = vcall(br, 1, SIG(3, 1), cmd[0] == 'u' ? 1 : 2, cmd[0] == 'u' ? 0 : P(w), 0, 0);
    } else if (!strcmp(cmd, "itemid")) {
        hr = vcall(br, 3, SIG(3, 1), P(w), P(out), 0, 0);
        snprintf(x, sizeof x, " id=%s", out[0] ? wtoutf8(PTR(out[0]), b, sizeof b) : "(none)");
        TKFree(PTR(out[0]));
    } else if (!strcmp(cmd, "login")) {
        char *pw = arg + strcspn(arg, " \t");
        if (*pw) *pw++ = 0;
        wchar *user = wfromutf8(arg), *pass = wfromutf8(pw + strspn(pw, " \t"));
        hr = vcall(tk.cb, 4, SIG(4, 1), P(user), P(pass), P(out), 0);
        low_free(user), low_free(pass);
    } else if (!strcmp(cmd, "access")) {
        hr = vcall(tk.cb, 5, SIG(4, 1), 0, P(w), P(out), 0);
        snprintf(x, sizeof x, " access=%u", out[0]);
    } else {
        printf("opc: unknown command '%s' (validate, read, browse, down, up, flat, itemid, login, access)\n", cmd);
        list = -2;
    }
    if (list > -2) printf("opc: %s: hr=0x%08X%s\n", cmd, (unsigned)hr, x);
    for (int i = 0; i < nels; i++) {
        if (list == 1) printf("  item %s\n", els[i].id ? els[i].id : els[i].name);
        else if (!list) printf("  %s %s\n", els[i].leaf ? "leaf" : "branch", els[i].name);
        low_free(els[i].name);
        low_free(els[i].id);
    }
    nels = 0;
    low_free(out);
    low_free(w);
}

int toolkit_console(const char *line)
{
    char buf[1024], *cmd, *arg;
    line += strspn(line, " \t");
    if (strncmp(line, "opc", 3) || (line[3] && !strchr(" \t\r\n", line[3]))) return 0;
    snprintf(buf, sizeof buf, "%s", line + 3);
    buf[strcspn(buf, "\r\n")] = 0;
    cmd = buf + strspn(buf, " \t");
    arg = cmd + strcspn(cmd, " \t");
    if (*arg) *arg++ = 0;
    arg += strspn(arg, " \t");
    for (size_t n = strlen(arg); n && strchr(" \t", arg[n - 1]); n--) arg[n - 1] = 0;
    if (!tk.cb) printf("opc: no server\n");
    else {
        if (!tk.connected) tk.connected = 1, log_a("Client connected");
        command(cmd, arg);
    }
    fflush(stdout);
    return 1;
}
