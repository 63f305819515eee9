/*
 * Host stand-in (part of libImpactHost.so): stands for the OPC server toolkit (OPCToolkit.dll: the CTK*
 * classes). One server per process: its CLSID, name, description, state and the program's
 * callback; items, the browser's element list, registration in the registry. There is no COM and
 * no real OPC client: the console's `opc ...` lines play the client (toolkit_console), calling the
 * callback and browser through their vtables and printing the answers.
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

struct elem { char *name, *id; int leaf; };
static struct elem *els;
static int nels, capels;

static void tk_log(const char *msg)
{
    if (!tk.cb) return;
    wchar *w = wfromutf8(msg);
    vcall(tk.cb, 6, SIG(2, 0), P(w), 0, 0, 0);
    low_free(w);
}

void *TKAlloc(uint32_t n) { return low_alloc(n); }
void TKFree(void *p) { low_free(p); }

/* ---- the server interface ---- */

int ServerInterfaceInitialize(void *p, void *inst, const void *clsid, const wchar *name, int flags,
                              uint8_t *r1, uint8_t *r2, uint32_t rate)
{
    (void)p; (void)inst; (void)flags; (void)r1; (void)r2; (void)rate;
    if (!clsid || !name) return (int)0x80070057;               /* E_INVALIDARG */
    memcpy(tk.clsid, clsid, 16);
    wtoutf8(name, tk.name, sizeof tk.name);
    tk.initialized = 1;
    return 0;
}

int ServerInterfaceSetDescription(void *p, const wchar *text)
{
    (void)p;
    wtoutf8(text, tk.desc, sizeof tk.desc);
    return 0;
}

void ServerInterfaceSetCallback(void *p, void *cb) { (void)p; tk.cb = cb; }

static char *guid_string(char *b)
{
    const uint8_t *g = tk.clsid;
    uint32_t d1;
    uint16_t d2, d3;
    memcpy(&d1, g, 4); memcpy(&d2, g + 4, 2); memcpy(&d3, g + 6, 2);
    sprintf(b, "{%08X-%04X-%04X-%02X%02X-%02X%02X%02X%02X%02X%02X}", d1, d2, d3,
            g[8], g[9], g[10], g[11], g[12], g[13], g[14], g[15]);
    return b;
}

int ServerInterfaceRegister(void *p, int flags)
{
    char guid[40], k1[128], k2[300];
    (void)p; (void)flags;
    if (!tk.initialized) return (int)0x8000FFFF;               /* E_UNEXPECTED */
    guid_string(guid);
    snprintf(k1, sizeof k1, "HKEY_CLASSES_ROOT\\CLSID\\%s", guid);
    snprintf(k2, sizeof k2, "HKEY_CLASSES_ROOT\\%s\\CLSID", tk.name);
    int rc = reg_put(k1, "", "REG_SZ", tk.desc);
    if (!rc) rc = reg_put(k2, "", "REG_SZ", guid);
    if (rc) return (int)(0x80070000u | (uint32_t)rc);
    tk_log("Server registered");
    return 0;
}

int ServerInterfaceUnregister(void *p)
{
    char guid[40], k1[128], k2[300];
    (void)p;
    if (!tk.initialized) return (int)0x8000FFFF;
    guid_string(guid);
    snprintf(k1, sizeof k1, "HKEY_CLASSES_ROOT\\CLSID\\%s", guid);
    snprintf(k2, sizeof k2, "HKEY_CLASSES_ROOT\\%s\\CLSID", tk.name);
    reg_remove(k1, "");
    reg_remove(k2, "");
    tk_log("Server unregistered");
    return 0;
}

int ServerInterfaceStart(void *p) { (void)p; tk.phase = 1; tk_log("Server started"); return 0; }
int ServerInterfaceStop(void *p) { (void)p; tk.phase = 2; tk_log("Server stopped"); return 0; }
int ServerInterfaceSetState(void *p, int state) { (void)p; tk.state = state; return 0; }

int ServerInterfaceLogEvent(void *p, int type, uint32_t id, const wchar *text, uint32_t n)
{
    (void)p; (void)type; (void)id; (void)n;
    if (tk.cb && text) {
        wchar *w = wdup(text);
        vcall(tk.cb, 6, SIG(2, 0), P(w), 0, 0, 0);
        low_free(w);
    }
    return 0;
}

/* the client goes away: the browser is deleted through its vtable and the callback forgotten */
void ServerInterfaceShutdown(void *p)
{
    (void)p;
    if (tk.browser) vcall(tk.browser, 4, SIG(1, 0), 0, 0, 0, 0);
    tk.browser = NULL;
    tk.cb = NULL;
    if (tk.phase == 1) tk.phase = 2;
}

int ServerInterfaceGetValue(void *p, int which, void *var)
{
    (void)p;
    VariantClear(var);
    if (which == 1) {
        *(uint16_t *)var = 3;                                   /* VT_I4 */
        U32(var, 8) = (uint32_t)tk.state;
    }
    return 0;
}

/* ---- items: +4 item ID, +16 VARIANT, +32 quality, +36 FILETIME ---- */

void *TKItemConstruct(void *p)
{
    memset(p, 0, 48);
    VariantInit((char *)p + 16);
    return p;
}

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

int BrowserAddElement(void *browser, const wchar *name, const wchar *itemID, int isLeaf)
{
    char b[1024];
    (void)browser;
    if (nels == capels) {
        struct elem *n = low_alloc(sizeof *n * (capels = capels ? 2 * capels : 32));
        if (nels) memcpy(n, els, sizeof *n * nels);
        low_free(els);
        els = n;
    }
    struct elem *e = &els[nels++];
    e->name = strcpy(low_alloc(strlen(wtoutf8(name, b, sizeof b)) + 1), b);
    e->id = itemID ? strcpy(low_alloc(strlen(wtoutf8(itemID, b, sizeof b)) + 1), b) : NULL;
    e->leaf = isLeaf;
    return 0;
}

static void els_clear(void)
{
    for (int i = 0; i < nels; i++) { low_free(els[i].name); low_free(els[i].id); }
    nels = 0;
}

void *CallbackConstruct(void *p) { memset((char *)p + 4, 0, 24); return p; }
void CallbackDestruct(void *p)
{
    if (tk.cb == p) { tk.cb = NULL; tk.browser = NULL; }
}

/* ---- the console plays the OPC client ---- */

static const char *phase_name(void)
{
    static const char *st[] = { "started", "running", "failed", "no configuration", "suspended", "test" };
    if (tk.phase == 0) return "not started";
    if (tk.phase == 2) return "stopped";
    return tk.state >= 0 && tk.state <= 5 ? st[tk.state] : "started";
}

void toolkit_print_state(void) { printf("server: %s\n", phase_name()); fflush(stdout); }

static void print_value(const void *v)
{
    const char *x = (const char *)v + 8;
    char b[1024];
    switch (*(const uint16_t *)v) {
    case 0: printf(" value=(empty)"); break;
    case 2: printf(" value=%d", *(const int16_t *)x); break;
    case 3: case 22: printf(" value=%d", *(const int32_t *)x); break;
    case 4: printf(" value=%g", *(const float *)x); break;
    case 5: printf(" value=%g", *(const double *)x); break;
    case 8: printf(" value=%s", wtoutf8(PTR(*(const uint32_t *)x), b, sizeof b)); break;
    case 11: printf(" value=%s", *(const int16_t *)x ? "true" : "false"); break;
    case 16: printf(" value=%d", *(const int8_t *)x); break;
    case 17: printf(" value=%u", *(const uint8_t *)x); break;
    case 18: printf(" value=%u", *(const uint16_t *)x); break;
    case 19: case 23: printf(" value=%u", *(const uint32_t *)x); break;
    case 20: printf(" value=%lld", *(const long long *)x); break;
    default: printf(" value=?"); break;
    }
}

static void *browser(void)
{
    if (!tk.browser) {
        tk.browser = PTR(vcall(tk.cb, 3, SIG(1, 2), 0, 0, 0, 0));
        if (tk.browser)
            printf("opc: browser: organization=%d\n", vcall(tk.browser, 0, SIG(1, 1), 0, 0, 0, 0));
    }
    if (!tk.browser) printf("opc: no browser\n");
    return tk.browser;
}

static void print_elements(int flat)
{
    for (int i = 0; i < nels; i++) {
        if (flat) printf("  item %s\n", els[i].id ? els[i].id : els[i].name);
        else printf("  %s %s\n", els[i].leaf ? "leaf" : "branch", els[i].name);
    }
    els_clear();
}

static void command(const char *cmd, char *arg)
{
    int hr, browsing = !strcmp(cmd, "browse") || !strcmp(cmd, "flat") || !strcmp(cmd, "down") ||
                       !strcmp(cmd, "up") || !strcmp(cmd, "itemid");
    if (browsing && !browser()) return;
    wchar *w = wfromutf8(arg);
    if (!strcmp(cmd, "validate")) {
        wchar *path = wfromutf8("");
        uint8_t *vi = low_alloc(8);
        hr = vcall(tk.cb, 0, SIG(5, 1), P(path), P(w), 0, P(vi));
        printf("opc: validate: hr=0x%08X vt=%u access=%d\n", (unsigned)hr, *(uint16_t *)vi, (int)U32(vi, 2));
        low_free(vi);
        low_free(path);
    } else if (!strcmp(cmd, "read")) {
        void *item = TKItemConstruct(low_alloc(48));
        uint32_t *items = low_alloc(8);
        U32(item, 4) = (uint32_t)P(wfromutf8(arg));
        items[0] = (uint32_t)P(item);
        vcall(tk.cb, 1, SIG(4, 0), P(items), 1, 1000, 0);
        tk.updated = NULL;
        hr = TKItemQuery(item);
        printf("opc: read: hr=0x%08X vt=%u", (unsigned)hr, *(uint16_t *)((char *)item + 16));
        print_value((char *)item + 16);
        printf(" quality=0x%04X\n", *(uint16_t *)((char *)item + 32));
        vcall(tk.cb, 7, SIG(3, 0), P(items), 1, 0, 0);
        TKItemDestruct(item);
        low_free(item);
        low_free(items);
    } else if (!strcmp(cmd, "browse")) {
        int h1 = vcall(tk.browser, 2, SIG(2, 1), 1, 0, 0, 0);
        int h2 = vcall(tk.browser, 2, SIG(2, 1), 2, 0, 0, 0);
        printf("opc: browse: hr=0x%08X\n", (unsigned)(h1 ? h1 : h2));
        print_elements(0);
    } else if (!strcmp(cmd, "flat")) {
        hr = vcall(tk.browser, 2, SIG(2, 1), 3, 0, 0, 0);
        printf("opc: flat: hr=0x%08X\n", (unsigned)hr);
        print_elements(1);
    } else if (!strcmp(cmd, "down") || !strcmp(cmd, "up")) {
        int up = cmd[0] == 'u';
        hr = vcall(tk.browser, 1, SIG(3, 1), up ? 1 : 2, up ? 0 : P(w), 0, 0);
        printf("opc: %s: hr=0x%08X\n", cmd, (unsigned)hr);
    } else if (!strcmp(cmd, "itemid")) {
        char b[1024];
        uint32_t *out = low_alloc(8);
        hr = vcall(tk.browser, 3, SIG(3, 1), P(w), P(out), 0, 0);
        wchar *id = PTR(out[0]);
        printf("opc: itemid: hr=0x%08X id=%s\n", (unsigned)hr, id ? wtoutf8(id, b, sizeof b) : "(none)");
        TKFree(id);
        low_free(out);
    } else if (!strcmp(cmd, "login")) {
        char *pw = arg + strcspn(arg, " \t");
        if (*pw) *pw++ = 0;
        pw += strspn(pw, " \t");
        wchar *user = wfromutf8(arg), *pass = wfromutf8(pw);
        uint32_t *sid = low_alloc(4);
        hr = vcall(tk.cb, 4, SIG(4, 1), P(user), P(pass), P(sid), 0);
        printf("opc: login: hr=0x%08X\n", (unsigned)hr);
        low_free(user); low_free(pass); low_free(sid);
    } else if (!strcmp(cmd, "access")) {
        uint32_t *acc = low_alloc(4);
        hr = vcall(tk.cb, 5, SIG(4, 1), 0, P(w), P(acc), 0);
        printf("opc: access: hr=0x%08X access=%u\n", (unsigned)hr, *acc);
        low_free(acc);
    } else {
        printf("opc: unknown command '%s' (validate, read, browse, down, up, flat, itemid, login, access)\n", cmd);
    }
    low_free(w);
}

int toolkit_console(const char *line)
{
    char buf[1024], *cmd, *arg;
    line += strspn(line, " \t");
    if (strncmp(line, "opc", 3) || (line[3] && line[3] != ' ' && line[3] != '\t' && line[3] != '\n' && line[3] != '\r'))
        return 0;
    snprintf(buf, sizeof buf, "%s", line + 3);
    buf[strcspn(buf, "\r\n")] = 0;
    cmd = buf + strspn(buf, " \t");
    arg = cmd + strcspn(cmd, " \t");
    if (*arg) *arg++ = 0;
    arg += strspn(arg, " \t");
    for (size_t n = strlen(arg); n && (arg[n - 1] == ' ' || arg[n - 1] == '\t'); n--) arg[n - 1] = 0;
    if (!tk.cb) printf("opc: no server\n");
    else {
        if (!tk.connected) { tk.connected = 1; tk_log("Client connected"); }
        command(cmd, arg);
    }
    fflush(stdout);
    return 1;
}
