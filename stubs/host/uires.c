/*
 * Host stand-in, part uires.c: stands for the program's compiled resources (read instead from the
 * plain resource file src/ImpactOPCServer.rc.txt), USER32's menus and icons, COMCTL32's image
 * lists, the shell's tray (Shell_NotifyIconW) and the small USER32/MFC helpers that only hand out
 * fixed values. Nothing is drawn; the console (ui.c) prints this state on `show`.
 *
 * Resource file format, one entry a line, `#` starts a comment line, texts in double quotes
 * (\" \\ \n \t escapes), ids decimal (or 0x hex, -1 for an unnamed static):
 *     dialog <id> "<title>"          then one control a line:  <class> <id> "<text>"
 *       (class: button, checkbox, static, tree)                   ... closed by `end`
 *     menu <id>                      then  popup "<text>" ... end,  item <id> "<text>",
 *                                    separator; closed by `end`
 *     string <id> "<text>"
 *     icon <id> "<name>"
 * The file is IMPACTOPC_RESOURCES (a full path) when set, else ImpactOPCServer.rc.txt in the
 * directory of the first argument of /proc/self/cmdline that ends in .exe. It is read once.
 */
#include "host.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <limits.h>
#include <pthread.h>

/* from ui.c */
const char *ui_win_label(uint32_t hwnd, char *buf, size_t n);

#define U32(x) ((uint32_t)(uintptr_t)(x))
#define AT(p, off) (*(uint32_t *)((uint8_t *)(p) + (off)))

static const wchar wempty[1] = {0};

/* ---- menus (HMENU = a low-memory Menu record) ---- */
#define MENU_MAGIC 0x554E454Du
#define MF_GRAYED 0x1u
#define MF_POPUP 0x10u
#define MF_SEPARATOR 0x800u

typedef struct Menu Menu;
typedef struct { uint32_t id, flags; wchar *text; Menu *popup; } MItem;
struct Menu {
    uint32_t magic;
    int n, cap, destroyed;
    MItem *items;
    int def;               /* default item: an id, or a position when defpos */
    int defpos;
    uint8_t *cmenu;        /* the CMenu handed out by MenuFromHandle */
    Menu *next;            /* all menus */
};
static Menu *menus;
static pthread_mutex_t menu_lock = PTHREAD_MUTEX_INITIALIZER;

/* Host memory only (the core's free() is the program's): a grown copy of an array. */
static void *regrow(void *old, size_t oldn, size_t newn)
{
    void *p = low_alloc(newn);
    if (old) {
        memcpy(p, old, oldn);
        low_free(old);
    }
    return p;
}

static Menu *menu_new(void)
{
    Menu *m = low_alloc(sizeof *m);
    if (!m) return NULL;
    m->magic = MENU_MAGIC;
    m->def = -1;
    pthread_mutex_lock(&menu_lock);
    m->next = menus;
    menus = m;
    pthread_mutex_unlock(&menu_lock);
    return m;
}

static Menu *menu_of(uint32_t h)
{
    Menu *m;
    if (!h) return NULL;
    pthread_mutex_lock(&menu_lock);
    for (m = menus; m && U32(m) != h; m = m->next) {}
    pthread_mutex_unlock(&menu_lock);
    return m;
}

static void menu_add(Menu *m, uint32_t flags, uint32_t id, const wchar *text, Menu *popup)
{
    if (m->n == m->cap) {
        m->cap = m->cap ? m->cap * 2 : 8;
        m->items = regrow(m->items, m->n * sizeof *m->items, m->cap * sizeof *m->items);
    }
    MItem *it = &m->items[m->n++];
    it->flags = flags;
    it->id = popup ? 0xFFFFFFFFu : id;
    it->text = (flags & MF_SEPARATOR) ? NULL : wdup(text ? text : wempty);
    it->popup = popup;
}

static Menu *menu_copy(const Menu *t)
{
    Menu *m = menu_new();
    for (int i = 0; i < t->n; i++) {
        const MItem *it = &t->items[i];
        menu_add(m, it->flags, it->id, it->text, it->popup ? menu_copy(it->popup) : NULL);
    }
    return m;
}

static void menu_print(const Menu *m, int depth)
{
    char buf[512];
    for (int i = 0; i < m->n; i++) {
        const MItem *it = &m->items[i];
        int isdef = m->defpos ? m->def == i : (m->def >= 0 && (uint32_t)m->def == it->id);
        printf("%*s", 2 + 2 * depth, "");
        if (it->flags & MF_SEPARATOR)
            printf("-----\n");
        else if (it->popup) {
            printf("popup \"%s\"\n", wtoutf8(it->text, buf, sizeof buf));
            menu_print(it->popup, depth + 1);
        } else
            printf("%u %s%s%s\n", it->id, wtoutf8(it->text, buf, sizeof buf),
                   isdef ? " (default)" : "", (it->flags & MF_GRAYED) ? " (grayed)" : "");
    }
}

/* ---- the resource file ---- */
typedef struct { char cls[32]; int id; wchar *text; } RCtl;
typedef struct { int id; wchar *title; int n, cap; RCtl *ctl; } RDlg;
typedef struct { int id; wchar *text; } RStr;
typedef struct { int id; Menu *menu; } RMenu;

static RDlg *dlgs; static int ndlg;
static RStr *strs; static int nstr;
static RMenu *rmenus; static int nrmenu;
static int *icons; static int nicon;
static pthread_once_t res_once = PTHREAD_ONCE_INIT;

#define GROW(arr, n) (arr = regrow(arr, (n) * sizeof *(arr), ((n) + 1) * sizeof *(arr)), &(arr)[(n)++])

/* Reads a quoted text at *s into out (UTF-8); returns 0 if there is none. */
static int parse_text(char **s, char *out, size_t n)
{
    char *p = *s;
    size_t k = 0;
    while (*p == ' ' || *p == '\t') p++;
    if (*p != '"') return 0;
    for (p++; *p && *p != '"'; p++) {
        char c = *p;
        if (c == '\\' && p[1]) {
            c = *++p;
            if (c == 'n') c = '\n';
            else if (c == 't') c = '\t';
        }
        if (k + 1 < n) out[k++] = c;
    }
    out[k] = 0;
    *s = *p ? p + 1 : p;
    return 1;
}

static int parse_int(char **s, int *v)
{
    char *e;
    long x = strtol(*s, &e, 0);
    if (e == *s) return 0;
    *v = (int)x;
    *s = e;
    return 1;
}

static FILE *res_open(char *path, size_t n)
{
    const char *env = getenv("IMPACTOPC_RESOURCES");
    if (env && *env) {
        snprintf(path, n, "%s", env);
        return fopen(path, "r");
    }
    FILE *f = fopen("/proc/self/cmdline", "rb");
    static char cmd[65536];
    size_t len = f ? fread(cmd, 1, sizeof cmd - 1, f) : 0;
    if (f) fclose(f);
    cmd[len] = 0;
    for (size_t i = 0; i < len; i += strlen(cmd + i) + 1) {
        char *a = cmd + i;
        size_t l = strlen(a);
        if (l >= 4 && strcasecmp(a + l - 4, ".exe") == 0) {
            char full[PATH_MAX];
            if (!realpath(a, full)) snprintf(full, sizeof full, "%s", a);
            char *slash = strrchr(full, '/');
            if (slash) *slash = 0;
            snprintf(path, n, "%s/ImpactOPCServer.rc.txt", slash ? full : ".");
            return fopen(path, "r");
        }
    }
    snprintf(path, n, "ImpactOPCServer.rc.txt (no .exe argument)");
    return NULL;
}

static void res_read(void)
{
    char path[PATH_MAX + 64], line[2048], text[1024];
    FILE *f = res_open(path, sizeof path);
    if (!f) {
        fprintf(stderr, "host: resource file %s not found\n", path);
        return;
    }
    RDlg *dlg = NULL;
    Menu *stack[16];
    int depth = 0, lineno = 0;
    while (fgets(line, sizeof line, f)) {
        char *s = line, word[32];
        int id = 0, k = 0;
        lineno++;
        while (isspace((unsigned char)*s)) s++;
        if (!*s || *s == '#') continue;
        while (*s && !isspace((unsigned char)*s) && k < 31) word[k++] = *s++;
        word[k] = 0;
        while (*s == ' ' || *s == '\t') s++;
        if (strcmp(word, "end") == 0) {
            if (dlg) dlg = NULL;
            else if (depth > 0) depth--;
        } else if (dlg) {
            if (!parse_int(&s, &id)) goto bad;
            if (!parse_text(&s, text, sizeof text)) text[0] = 0;
            if (dlg->n == dlg->cap) {
                dlg->cap = dlg->cap ? dlg->cap * 2 : 8;
                dlg->ctl = regrow(dlg->ctl, dlg->n * sizeof *dlg->ctl, dlg->cap * sizeof *dlg->ctl);
            }
            RCtl *c = &dlg->ctl[dlg->n++];
            snprintf(c->cls, sizeof c->cls, "%s", word);
            c->id = id;
            c->text = wfromutf8(text);
        } else if (depth > 0) {
            Menu *m = stack[depth - 1];
            if (strcmp(word, "separator") == 0)
                menu_add(m, MF_SEPARATOR, 0, NULL, NULL);
            else if (strcmp(word, "item") == 0 && parse_int(&s, &id) && parse_text(&s, text, sizeof text)) {
                wchar *w = wfromutf8(text);
                menu_add(m, 0, (uint32_t)id, w, NULL);
                low_free(w);
            } else if (strcmp(word, "popup") == 0 && parse_text(&s, text, sizeof text) && depth < 16) {
                Menu *sub = menu_new();
                wchar *w = wfromutf8(text);
                menu_add(m, MF_POPUP, 0, w, sub);
                low_free(w);
                stack[depth++] = sub;
            } else goto bad;
        } else if (strcmp(word, "dialog") == 0 && parse_int(&s, &id)) {
            dlg = GROW(dlgs, ndlg);
            memset(dlg, 0, sizeof *dlg);
            dlg->id = id;
            dlg->title = wfromutf8(parse_text(&s, text, sizeof text) ? text : "");
        } else if (strcmp(word, "menu") == 0 && parse_int(&s, &id)) {
            RMenu *r = GROW(rmenus, nrmenu);
            r->id = id;
            r->menu = menu_new();
            stack[0] = r->menu;
            depth = 1;
        } else if (strcmp(word, "string") == 0 && parse_int(&s, &id) && parse_text(&s, text, sizeof text)) {
            RStr *r = GROW(strs, nstr);
            r->id = id;
            r->text = wfromutf8(text);
        } else if (strcmp(word, "icon") == 0 && parse_int(&s, &id)) {
            *GROW(icons, nicon) = id;
        } else {
        bad:
            fprintf(stderr, "host: %s:%d: not understood: %s", path, lineno, line);
        }
    }
    fclose(f);
}

static void res_load(void) { pthread_once(&res_once, res_read); }

const wchar *res_string(int id)
{
    res_load();
    for (int i = 0; i < nstr; i++)
        if (strs[i].id == id) return strs[i].text;
    return NULL;
}

/* A dialog template: its title and number of controls, or -1 when there is none. */
int ui_res_dialog(int id, const wchar **title)
{
    res_load();
    for (int i = 0; i < ndlg; i++)
        if (dlgs[i].id == id) {
            *title = dlgs[i].title;
            return dlgs[i].n;
        }
    return -1;
}

int ui_res_control(int dlg, int i, const char **cls, int *id, const wchar **text)
{
    for (int k = 0; k < ndlg; k++)
        if (dlgs[k].id == dlg && i >= 0 && i < dlgs[k].n) {
            *cls = dlgs[k].ctl[i].cls;
            *id = dlgs[k].ctl[i].id;
            *text = dlgs[k].ctl[i].text;
            return 1;
        }
    return 0;
}

/* ---- menu exports ---- */
static uint32_t popup_menu, popup_owner;

void *LoadMenuW(void *hInst, const wchar *name)
{
    uint32_t id = U32(name);
    (void)hInst;
    res_load();
    if (id < 0x10000)
        for (int i = 0; i < nrmenu; i++)
            if (rmenus[i].id == (int)id) return menu_copy(rmenus[i].menu);
    fprintf(stderr, "host: no menu %u in the resource file\n", id);
    host_set_last_error(1814); /* ERROR_RESOURCE_NAME_NOT_FOUND */
    return NULL;
}

void *GetSubMenu(void *h, int pos)
{
    Menu *m = menu_of(U32(h));
    return m && pos >= 0 && pos < m->n ? m->items[pos].popup : NULL;
}

uint32_t GetMenuItemID(void *h, int pos)
{
    Menu *m = menu_of(U32(h));
    if (!m || pos < 0 || pos >= m->n || m->items[pos].popup) return 0xFFFFFFFFu;
    return (m->items[pos].flags & MF_SEPARATOR) ? 0 : m->items[pos].id;
}

int SetMenuDefaultItem(void *h, uint32_t item, uint32_t byPos)
{
    Menu *m = menu_of(U32(h));
    if (!m) return 0;
    m->def = (int)item;
    m->defpos = byPos != 0;
    return 1;
}

int AppendMenuW(void *h, uint32_t flags, uint32_t id, const wchar *text)
{
    Menu *m = menu_of(U32(h));
    if (!m) return 0;
    menu_add(m, flags, id, text, (flags & MF_POPUP) ? menu_of(id) : NULL);
    return 1;
}

static struct { uint32_t hwnd; Menu *menu; } sysmenus[64];

void *GetSystemMenu(void *hwnd, int bRevert)
{
    uint32_t h = U32(hwnd);
    int i;
    for (i = 0; i < 64 && sysmenus[i].hwnd && sysmenus[i].hwnd != h; i++) {}
    if (i == 64) return NULL;
    if (!sysmenus[i].hwnd) {
        sysmenus[i].hwnd = h;
        sysmenus[i].menu = menu_new();
    }
    if (bRevert) {
        sysmenus[i].menu->n = 0;
        return NULL;
    }
    return sysmenus[i].menu;
}

void ui_print_sysmenu(uint32_t hwnd)
{
    for (int i = 0; i < 64 && sysmenus[i].hwnd; i++)
        if (sysmenus[i].hwnd == hwnd && sysmenus[i].menu->n) {
            printf("  system menu:\n");
            menu_print(sysmenus[i].menu, 1);
        }
}

int TrackPopupMenu(void *h, uint32_t flags, int x, int y, int reserved, void *owner, void *rect)
{
    (void)flags; (void)x; (void)y; (void)reserved; (void)rect;
    if (!menu_of(U32(h))) return 0;
    popup_menu = U32(h);
    popup_owner = U32(owner);
    return 1;
}

uint32_t ui_popup_owner(void) { return popup_menu ? popup_owner : 0; }
void ui_popup_close(void) { popup_menu = popup_owner = 0; }

void ui_print_popup(void)
{
    Menu *m = menu_of(popup_menu);
    char buf[300];
    if (!m) return;
    printf("popup menu (owner %s):\n", ui_win_label(popup_owner, buf, sizeof buf));
    menu_print(m, 0);
}

void *MenuFromHandle(void *h)
{
    Menu *m = menu_of(U32(h));
    if (!m) return NULL;
    if (!m->cmenu) {
        m->cmenu = low_alloc(8);
        AT(m->cmenu, 4) = U32(m);
    }
    return m->cmenu;
}

int MenuAttach(void *cmenu, void *h)
{
    AT(cmenu, 4) = U32(h);
    return U32(h) != 0;
}

/* The record stays (an open popup may still print it); only the handle goes. */
int MenuDestroyMenu(void *cmenu)
{
    Menu *m = menu_of(AT(cmenu, 4));
    AT(cmenu, 4) = 0;
    if (!m) return 0;
    m->destroyed = 1;
    return 1;
}

/* ---- the tray icon ---- */
static struct { int added; uint32_t hwnd, uid, cbmsg, icon; wchar tip[128]; } tray;

int Shell_NotifyIconW(uint32_t msg, void *data)
{
    uint8_t *d = data;
    if (!d) return 0;
    if (msg == 2) { /* NIM_DELETE */
        int was = tray.added;
        tray.added = 0;
        return was;
    }
    if (msg != 0 && msg != 1) return 1; /* NIM_SETFOCUS, NIM_SETVERSION */
    if (msg == 1 && !tray.added) return 0;
    uint32_t flags = AT(d, 12);
    tray.added = 1;
    tray.hwnd = AT(d, 4);
    tray.uid = AT(d, 8);
    if (flags & 1) tray.cbmsg = AT(d, 16);
    if (flags & 2) tray.icon = AT(d, 20);
    if (flags & 4) {
        const wchar *tip = (const wchar *)(d + 24);
        int i;
        for (i = 0; i < 127 && tip[i]; i++) tray.tip[i] = tip[i];
        tray.tip[i] = 0;
    }
    return 1;
}

void ui_print_tray(void)
{
    char buf[512];
    if (tray.added) printf("tray: %s\n", wtoutf8(tray.tip, buf, sizeof buf));
    else printf("tray: none\n");
}

int ui_tray_target(uint32_t *hwnd, uint32_t *msg, uint32_t *uid)
{
    if (!tray.added || !tray.cbmsg) return 0;
    *hwnd = tray.hwnd;
    *msg = tray.cbmsg;
    *uid = tray.uid;
    return 1;
}

/* A window is gone: its popup closes and its system menu is forgotten. */
void ui_forget_window(uint32_t hwnd)
{
    if (popup_owner == hwnd) ui_popup_close();
    for (int i = 0; i < 64 && sysmenus[i].hwnd; i++)
        if (sysmenus[i].hwnd == hwnd) {
            for (; i < 63 && sysmenus[i + 1].hwnd; i++) sysmenus[i] = sysmenus[i + 1];
            sysmenus[i].hwnd = 0;
            break;
        }
}

/* ---- icons and image lists: handles only ---- */
#define ICON_MAGIC 0x4E4F4349u
static struct { uint32_t id; uint32_t *h; } iconh[64];
static int niconh;

void *LoadIconW(void *hInst, const wchar *name)
{
    uint32_t id = U32(name) < 0x10000 ? U32(name) : 0xFFFF; /* a named icon: one placeholder */
    (void)hInst;
    for (int i = 0; i < niconh; i++)
        if (iconh[i].id == id) return iconh[i].h;
    if (niconh == 64) return iconh[0].h;
    uint32_t *h = low_alloc(16);
    h[0] = ICON_MAGIC;
    h[1] = id;
    iconh[niconh].id = id;
    iconh[niconh++].h = h;
    return h;
}

int DrawIcon(void *hdc, int x, int y, void *icon) { (void)hdc; (void)x; (void)y; (void)icon; return 1; }

#define IMGL_MAGIC 0x4C474D49u
typedef struct { uint32_t magic; int count; uint8_t *obj; } ImgList;

void *ImageListConstruct(void *p) { AT(p, 4) = 0; return p; }
void ImageListDestruct(void *p) { AT(p, 4) = 0; }

int ImageListCreate(void *p, int cx, int cy, uint32_t flags, int initial, int grow)
{
    (void)cx; (void)cy; (void)flags; (void)initial; (void)grow;
    ImgList *l = low_alloc(sizeof *l);
    l->magic = IMGL_MAGIC;
    AT(p, 4) = U32(l);
    return 1;
}

void *ImageListFromHandle(void *h)
{
    ImgList *l = h;
    if (!l || l->magic != IMGL_MAGIC) return NULL;
    if (!l->obj) {
        l->obj = low_alloc(8);
        AT(l->obj, 4) = U32(l);
    }
    return l->obj;
}

int ImageList_ReplaceIcon(void *h, int i, void *icon)
{
    ImgList *l = h;
    (void)icon;
    if (!l || l->magic != IMGL_MAGIC) return -1;
    if (i < 0) return l->count++;
    return i < l->count ? i : -1;
}

/* ---- fixed values ---- */
static pthread_mutex_t msg_lock = PTHREAD_MUTEX_INITIALIZER;
static char **msgnames;
static int nmsgnames;

uint32_t RegisterWindowMessageW(const wchar *name)
{
    char buf[512];
    int i;
    if (!name || !*name) return 0;
    wtoutf8(name, buf, sizeof buf);
    pthread_mutex_lock(&msg_lock);
    for (i = 0; i < nmsgnames && strcasecmp(msgnames[i], buf) != 0; i++) {}
    if (i == nmsgnames) {
        char *copy = low_alloc(strlen(buf) + 1);
        strcpy(copy, buf);
        *GROW(msgnames, nmsgnames) = copy;
    }
    pthread_mutex_unlock(&msg_lock);
    return 0xC000u + (uint32_t)i;
}

int GetSystemMetrics(int i)
{
    switch (i) {
    case 0: return 1024;          /* SM_CXSCREEN */
    case 1: return 768;           /* SM_CYSCREEN */
    case 11: case 12: return 32;  /* SM_CXICON, SM_CYICON */
    case 49: case 50: return 16;  /* SM_CXSMICON, SM_CYSMICON */
    default: return 0;
    }
}

int GetCursorPos(void *pt)
{
    if (!pt) return 0;
    ((int32_t *)pt)[0] = ((int32_t *)pt)[1] = 0;
    return 1;
}

int SetForegroundWindow(void *hwnd) { (void)hwnd; return 1; }
int IsIconic(void *hwnd) { (void)hwnd; return 0; }
int UpdateWindow(void *hwnd) { (void)hwnd; return 1; }
int KillTimer(void *hwnd, uint32_t id) { (void)hwnd; (void)id; return 1; }

static void *fixed(void **slot, size_t n)
{
    static pthread_mutex_t l = PTHREAD_MUTEX_INITIALIZER;
    pthread_mutex_lock(&l);
    if (!*slot) *slot = low_alloc(n);
    pthread_mutex_unlock(&l);
    return *slot;
}

void *AfxFindResourceHandle(const wchar *name, const wchar *type)
{
    static void *hinst;
    (void)name; (void)type;
    return fixed(&hinst, 16);
}

const wchar *AfxRegisterWndClass(uint32_t style, void *cursor, void *brush, void *icon)
{
    static void *name;
    (void)style; (void)cursor; (void)brush; (void)icon;
    if (!name) {
        wchar *w = fixed(&name, 32);
        const char *s = "AfxHostWindow";
        for (int i = 0; s[i]; i++) w[i] = (wchar)s[i];
    }
    return name;
}

/* CRuntimeClass (32-bit): +0 class name (char*), +4 object size, +8 schema 0xFFFF. */
static void *runtime_class(void **slot, const char *cls, int size)
{
    uint8_t *r = fixed(slot, 48);
    if (!AT(r, 4)) {
        memcpy(r + 32, cls, strlen(cls) + 1);
        AT(r, 0) = U32(r + 32);
        AT(r, 8) = 0xFFFF;
        AT(r, 4) = (uint32_t)size;
    }
    return r;
}

void *GetDialogRuntimeClass(void) { static void *r; return runtime_class(&r, "CDialog", 168); }
void *GetWndRuntimeClass(void) { static void *r; return runtime_class(&r, "CWnd", 64); }
void *GetBaseRuntimeClass(void) { static void *r; return runtime_class(&r, "CObject", 4); }
void AfxClassInit(void *cls) { (void)cls; }

int AfxMessageBox(const wchar *text, uint32_t type, uint32_t help)
{
    char buf[2048];
    (void)type; (void)help;
    printf("message: %s\n", text ? wtoutf8(text, buf, sizeof buf) : "");
    fflush(stdout);
    return 1; /* IDOK */
}
