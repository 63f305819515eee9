/*
 * Host stand-in, part ui.c: stands for USER32's windows and messages, MFC's window classes (CWnd,
 * CDialog, CTreeCtrl, CButton, CStatic, CPaintDC) and their message maps, and the console through
 * which a person drives the program (console_loop: one command a line on stdin, answers on
 * stdout). A window is a record in low memory (its address is the HWND); nothing is drawn.
 */
#include "host.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <poll.h>
#include <unistd.h>
#include <pthread.h>
#include <time.h>

/* from the core (mfc.c) */
extern void *ConstructStringW(void *str, const wchar *text);
extern void *AfxGetModuleState(void);
/* from uires.c */
int ui_res_dialog(int id, const wchar **title);
int ui_res_control(int dlg, int i, const char **cls, int *id, const wchar **text);
void ui_print_tray(void);
void ui_print_popup(void);
void ui_print_sysmenu(uint32_t hwnd);
uint32_t ui_popup_owner(void);
void ui_popup_close(void);
int ui_tray_target(uint32_t *hwnd, uint32_t *msg, uint32_t *uid);
void ui_forget_window(uint32_t hwnd);

#define U32(x) ((uint32_t)(uintptr_t)(x))
#define AT(p, off) (*(uint32_t *)((uint8_t *)(p) + (off)))

#define WM_DESTROY 0x0002
#define WM_CLOSE 0x0010
#define WM_WINDOWPOSCHANGING 0x0046
#define WM_NOTIFY 0x004E
#define WM_COMMAND 0x0111
#define WM_SYSCOMMAND 0x0112
#define WM_RBUTTONUP 0x0205
#define BM_GETCHECK 240
#define BM_SETCHECK 241
#define TVM_GETNEXTITEM 4362
#define TVM_SELECTITEM 4363
#define TVGN_CARET 9
#define TVI_ROOT 0xFFFF0000u
#define TVI_FIRST 0xFFFF0001u
#define TVI_LAST 0xFFFF0002u
#define TVI_SORT 0xFFFF0003u
#define TVIF_TEXT 1u
#define TVIF_PARAM 4u
#define TVIF_STATE 8u
#define TVIS_SELECTED 2u
#define NM_CLICK (-2)
#define ID_APP_EXIT 57665

/* The CDialog's host part (inside its 168 bytes): */
#define DLG_TEMPLATE 64   /* template id */
#define DLG_PARENT 68     /* parent CWnd* */
#define DLG_WINDOW 72     /* its window record, kept after +32 is cleared */

enum { W_PLAIN, W_DIALOG, W_BUTTON, W_CHECKBOX, W_STATIC, W_TREE };
static const char *const cls_names[] = {"window", "dialog", "button", "checkbox", "static", "tree"};

static const wchar wempty[1] = {0};

#define WIN_MAGIC 0x444E5748u
#define ITEM_MAGIC 0x4D455449u

typedef struct Win Win;
typedef struct Item Item;
struct Item {                       /* HTREEITEM */
    uint32_t magic;
    int32_t lparam;
    wchar *text;
    Win *tree;
    Item *parent, *first, *last, *next, *prev;
};
struct Win {                        /* HWND */
    uint32_t magic;
    int cls, id;
    wchar *text;
    int visible, destroyed, destroying, disabled, check;
    int initializing, hidden_early, ended, result;
    uint8_t *obj;                   /* the bound CWnd */
    uint8_t *tmp;                   /* the CWnd GetDlgItem hands out for an unbound control */
    Win *parent, *first, *last, *next, *allnext;
    Item root;                      /* a tree's top level */
    Item *sel;
};

static Win *all_first, *all_last;

static Win *win_of(uint32_t h)
{
    if (!h) return NULL;
    for (Win *w = all_first; w; w = w->allnext)
        if (U32(w) == h) return w;
    return NULL;
}

static Win *win_of_obj(const void *p) { return p ? win_of(AT(p, 32)) : NULL; }

static Win *win_new(int cls, int id, const wchar *text, Win *parent)
{
    Win *w = low_alloc(sizeof *w);
    w->magic = WIN_MAGIC;
    w->cls = cls;
    w->id = id;
    w->text = wdup(text ? text : wempty);
    w->result = -1;
    w->parent = parent;
    w->visible = parent != NULL;    /* controls are visible in their dialog */
    if (parent) {
        if (parent->last) parent->last->next = w;
        else parent->first = w;
        parent->last = w;
    }
    if (all_last) all_last->allnext = w;
    else all_first = w;
    all_last = w;
    return w;
}

static void bind(Win *w, uint8_t *p)
{
    w->obj = p;
    AT(p, 32) = U32(w);
}

static Win *find_child(Win *w, int id)
{
    for (Win *c = w ? w->first : NULL; c; c = c->next)
        if (c->id == id && !c->destroyed) return c;
    return NULL;
}

const char *ui_win_label(uint32_t hwnd, char *buf, size_t n)
{
    Win *w = win_of(hwnd);
    char t[256];
    if (!w) snprintf(buf, n, "(no window)");
    else snprintf(buf, n, "\"%s\"", wtoutf8(w->text, t, sizeof t));
    return buf;
}

/* ---- calls into the program ---- */
static int slot_fn(const void *obj, int slot)
{
    return obj && AT(obj, 0) ? vslot((void *)obj, slot) : 0;
}

static int map_match(const int32_t *e, uint32_t msg, uint32_t wp, int32_t lp)
{
    uint32_t em = (uint32_t)e[0], id = (uint32_t)e[2], last = (uint32_t)e[3];
    if (msg >= 0xC000 && msg <= 0xFFFF)
        return em == 0xC000 && e[3] && *(uint32_t *)PTR(e[3]) == msg;
    if (em != msg) return 0;
    if (last < id) last = id;
    if (msg == WM_COMMAND)
        return (uint32_t)e[1] == (wp >> 16) && (wp & 0xFFFF) >= id && (wp & 0xFFFF) <= last;
    if (msg == WM_NOTIFY) {
        const int32_t *nm = PTR(lp);
        return nm && e[1] == nm[2] && (uint32_t)nm[1] >= id && (uint32_t)nm[1] <= last;
    }
    return 1;
}

static int map_call(uint8_t *p, const int32_t *e, uint32_t wp, int32_t lp)
{
    int fn = e[5], r = 0;
    int32_t *res;
    switch (e[4]) {
    case 1: host_call(fn, 3, P(p), 0, 0, 0, 0); return 0;                  /* AfxSig_v */
    case 2: host_call(fn, 9, P(p), (int)wp, lp, 0, 0); return 0;           /* AfxSig_vwl */
    case 3: return host_call(fn, 10, P(p), (int)wp, lp, 0, 0);             /* AfxSig_lwl */
    case 4:                                                                 /* AfxSig_vN */
        res = low_alloc(4);
        host_call(fn, 9, P(p), lp, P(res), 0, 0);
        r = *res;
        low_free(res);
        return r;
    case 5: host_call(fn, 6, P(p), lp, 0, 0, 0); return 0;                 /* AfxSig_vp */
    case 6: return host_call(fn, 5, P(p), 0, 0, 0, 0);                     /* AfxSig_h */
    default:
        fprintf(stderr, "host: message map entry with signature %d not known\n", e[4]);
        return 0;
    }
}

/* Finds the handler in p's message map (then its bases) and calls it. */
static int map_dispatch(uint8_t *p, uint32_t msg, uint32_t wp, int32_t lp, int *handled)
{
    int fn = slot_fn(p, 0);
    *handled = 0;
    if (!fn) return 0;
    uint32_t map = (uint32_t)host_call(fn, 5, P(p), 0, 0, 0, 0);
    for (int guard = 0; map && guard < 64; guard++) {
        const uint32_t *m = PTR(map);
        const int32_t *e = PTR(m[1]);
        for (; e && (e[0] || e[5]); e += 6)
            if (e[5] && map_match(e, msg, wp, lp)) {
                *handled = 1;
                return map_call(p, e, wp, lp);
            }
        map = m[0];
    }
    return 0;
}

void DialogOnOK(void *p);
void DialogOnCancel(void *p);
int DialogOnInitDialog(void *p);

static void call_ok_cancel(uint8_t *p, int cancel)
{
    int fn = slot_fn(p, cancel ? 4 : 3);
    if (fn) host_call(fn, 3, P(p), 0, 0, 0, 0);
    else if (cancel) DialogOnCancel(p);
    else DialogOnOK(p);
}

static int win_send(Win *w, uint32_t msg, uint32_t wp, int32_t lp);

/* A message to a window bound to a program object: its map, a dialog's defaults, the app's map. */
static int route(Win *w, uint32_t msg, uint32_t wp, int32_t lp)
{
    uint8_t *p = w->obj;
    int handled, r = map_dispatch(p, msg, wp, lp, &handled);
    if (handled) return r;
    if (w->cls == W_DIALOG) {
        if (msg == WM_COMMAND && (wp == 1 || wp == 2)) {
            call_ok_cancel(p, wp == 2);
            return 0;
        }
        if (msg == WM_CLOSE) /* as the dialog manager does: IDCANCEL, through the map first */
            return win_send(w, WM_COMMAND, 2, 0);
    }
    if (msg == WM_COMMAND) {
        uint8_t *ms = AfxGetModuleState();
        uint8_t *app = ms ? PTR(AT(ms, 4)) : NULL;
        if (app) {
            r = map_dispatch(app, msg, wp, lp, &handled);
            if (handled) return r;
        }
    }
    if (msg == WM_SYSCOMMAND && (wp & 0xFFF0) == 0xF060) /* SC_CLOSE, as DefWindowProc does */
        return win_send(w, WM_CLOSE, 0, 0);
    return 0;
}

static void tree_select(Win *t, Item *i) { t->sel = i; }

static Item *item_of(Win *t, uint32_t h)
{
    Item *i = PTR(h);
    if (!h || h >= 0x80000000u || (h & 3)) return NULL;
    return i->magic == ITEM_MAGIC && i->tree == t ? i : NULL;
}

/* SendMessage: a control's own messages, else the bound object's message map. */
static int win_send(Win *w, uint32_t msg, uint32_t wp, int32_t lp)
{
    if (!w || w->destroyed) return 0;
    if (w->cls == W_TREE) {
        if (msg == TVM_SELECTITEM && wp == TVGN_CARET) {
            Item *i = item_of(w, (uint32_t)lp);
            if (lp && !i) return 0;
            tree_select(w, i);
            return 1;
        }
        if (msg == TVM_GETNEXTITEM && wp == TVGN_CARET) return P(w->sel);
    } else if (w->cls == W_CHECKBOX) {
        if (msg == BM_GETCHECK) return w->check;
        if (msg == BM_SETCHECK) { w->check = (int)wp; return 0; }
    }
    return w->obj ? route(w, msg, wp, lp) : 0;
}

int SendMessageW(void *hwnd, uint32_t msg, uint32_t wp, int32_t lp)
{
    return win_send(win_of(U32(hwnd)), msg, wp, lp);
}

/* ---- posted messages: any thread posts, the console loop delivers ---- */
typedef struct Posted { uint32_t hwnd, msg, wp; int32_t lp; struct Posted *next; } Posted;
static pthread_mutex_t qlock = PTHREAD_MUTEX_INITIALIZER;
static Posted *qhead, *qtail;

int PostMessageW(void *hwnd, uint32_t msg, uint32_t wp, int32_t lp)
{
    Posted *m = low_alloc(sizeof *m);
    if (!m) return 0;
    m->hwnd = U32(hwnd);
    m->msg = msg;
    m->wp = wp;
    m->lp = lp;
    m->next = NULL;
    pthread_mutex_lock(&qlock);
    if (qtail) qtail->next = m;
    else qhead = m;
    qtail = m;
    pthread_mutex_unlock(&qlock);
    return 1;
}

/* Delivers what is queued now; what the handlers post waits for the next round. */
static void deliver_posted(void)
{
    pthread_mutex_lock(&qlock);
    Posted *m = qhead;
    qhead = qtail = NULL;
    pthread_mutex_unlock(&qlock);
    while (m) {
        Posted *next = m->next;
        if (m->msg) win_send(win_of(m->hwnd), m->msg, m->wp, m->lp);
        low_free(m);
        m = next;
    }
}

/* ---- windows ---- */
/* notify: WM_DESTROY to the bound objects (not when a C++ destructor is the caller) */
static void win_destroy(Win *w, int notify)
{
    if (w->destroyed || w->destroying) return;
    w->destroying = 1;
    if (w->obj && notify) win_send(w, WM_DESTROY, 0, 0);
    for (Win *c = w->first; c; c = c->next) win_destroy(c, notify);
    w->destroyed = 1;
    w->visible = 0;
    w->ended = 1;
    if (w->obj && AT(w->obj, 32) == U32(w)) AT(w->obj, 32) = 0;
    if (w->tmp) AT(w->tmp, 32) = 0;
    ui_forget_window(U32(w));
}

/* Shows or hides; a show first asks the window with WM_WINDOWPOSCHANGING, which may refuse. */
static int win_show(Win *w, int cmd)
{
    int prev = w->visible;
    if (cmd == 0) {
        w->visible = 0;
        if (w->initializing) w->hidden_early = 1;
        return prev;
    }
    if (prev || w->destroyed) return prev;
    uint8_t *pos = low_alloc(28);
    AT(pos, 0) = U32(w);
    AT(pos, 24) = 0x40 | 0x1 | 0x2 | 0x4; /* SWP_SHOWWINDOW | NOSIZE | NOMOVE | NOZORDER */
    win_send(w, WM_WINDOWPOSCHANGING, 0, P(pos));
    if ((AT(pos, 24) & 0x40) && !w->destroyed) w->visible = 1;
    low_free(pos);
    return prev;
}

void *WndConstruct(void *p)
{
    memset((uint8_t *)p + 4, 0, 60);
    return p;
}

static void wnd_release(void *p)
{
    Win *w = win_of_obj(p);
    if (w) {
        if (w->obj == p) w->obj = NULL; /* the object is going: no more calls into it */
        win_destroy(w, 0);
    }
    AT(p, 32) = 0;
}

void WndDestruct(void *p) { wnd_release(p); }
void TreeCtrlDestruct(void *p) { wnd_release(p); }
void StaticDestruct(void *p) { wnd_release(p); }
void ButtonDestruct(void *p) { wnd_release(p); }

int WndDestroyWindow(void *p)
{
    Win *w = win_of_obj(p);
    if (!w || w->destroyed) return 0;
    win_destroy(w, 1);
    AT(p, 32) = 0;
    return 1;
}

int WndShowWindow(void *p, int cmd)
{
    Win *w = win_of_obj(p);
    return w ? win_show(w, cmd) : 0;
}

int WndDefault(void *p) { (void)p; return 0; }

int WndDefWindowProc(void *p, uint32_t msg, uint32_t wp, int32_t lp)
{
    (void)p; (void)msg; (void)wp; (void)lp;
    return 0;
}

int WndCreateEx(void *p, uint32_t exStyle, const wchar *cls, const wchar *name, uint32_t style,
                int x, int y, int cx, int cy, void *parent, void *menu, void *param)
{
    (void)exStyle; (void)cls; (void)style; (void)x; (void)y; (void)cx; (void)cy;
    (void)parent; (void)menu; (void)param;
    Win *w = win_new(W_PLAIN, 0, name, NULL);
    bind(w, p);
    return 1;
}

int EnableWindow(void *hwnd, int enable)
{
    Win *w = win_of(U32(hwnd));
    if (!w) return 0;
    int was = w->disabled;
    w->disabled = !enable;
    return was;
}

int GetClientRect(void *hwnd, void *rect)
{
    Win *w = win_of(U32(hwnd));
    int32_t *r = rect;
    if (!w || !r) return 0;
    r[0] = r[1] = 0;
    r[2] = w->cls == W_DIALOG ? 400 : w->cls == W_TREE ? 380 : 100;
    r[3] = w->cls == W_DIALOG ? 300 : w->cls == W_TREE ? 240 : 20;
    return 1;
}

void *GetDlgItem(void *p, int id)
{
    Win *c = find_child(win_of_obj(p), id);
    if (!c) return NULL;
    if (c->obj) return c->obj;
    if (!c->tmp) {
        c->tmp = low_alloc(64);
        AT(c->tmp, 32) = U32(c);
    }
    return c->tmp;
}

void SetWindowText(void *p, const wchar *text)
{
    Win *w = win_of_obj(p);
    if (!w) return;
    low_free(w->text);
    w->text = wdup(text ? text : wempty);
}

static uint8_t *fake_hdc;

void *PaintDCConstruct(void *p, void *wnd)
{
    (void)wnd;
    if (!fake_hdc) fake_hdc = low_alloc(16);
    AT(p, 4) = U32(fake_hdc);
    return p;
}

void PaintDCDestruct(void *p) { AT(p, 4) = 0; }

/* ---- dialogs ---- */
static uint8_t *modal[32];
static int nmodal;

static Win *dialog_rec(const void *p)
{
    Win *w = p ? win_of(AT(p, DLG_WINDOW)) : NULL;
    return w && w->obj == p ? w : NULL;
}

static void dialog_end(void *p, int result)
{
    Win *w = dialog_rec(p);
    if (!w) w = win_of_obj(p);
    if (!w) return;
    w->ended = 1;
    w->result = result;
    w->visible = 0;
}

static int cls_of(const char *name)
{
    for (int i = 0; i < 6; i++)
        if (strcmp(name, cls_names[i]) == 0) return i;
    return W_STATIC;
}

/* Builds the window and its controls, binds it, runs OnInitDialog and shows it. */
static Win *dialog_start(uint8_t *p, int tid)
{
    const wchar *title, *text;
    const char *cls;
    int n = ui_res_dialog(tid, &title), id;
    if (n < 0) {
        fprintf(stderr, "host: no dialog %d in the resource file\n", tid);
        return NULL;
    }
    Win *w = win_new(W_DIALOG, tid, title, NULL);
    for (int i = 0; i < n; i++)
        if (ui_res_control(tid, i, &cls, &id, &text)) win_new(cls_of(cls), id, text, w);
    bind(w, p);
    AT(p, DLG_WINDOW) = U32(w);
    w->initializing = 1;
    int fn = slot_fn(p, 2);
    if (fn) host_call(fn, 4, P(p), 0, 0, 0, 0);
    else DialogOnInitDialog(p);
    w->initializing = 0;
    if (!w->hidden_early && !w->ended) win_show(w, 5);
    return w;
}

void *DialogConstruct(void *p, uint32_t tid, void *parent)
{
    memset((uint8_t *)p + 4, 0, 164);
    AT(p, DLG_TEMPLATE) = tid;
    AT(p, DLG_PARENT) = U32(parent);
    return p;
}

void DialogDestruct(void *p) { wnd_release(p); }

int DialogCreate(void *p, const wchar *name, void *parent)
{
    uint32_t tid = U32(name);
    if (tid >= 0x10000) return 0; /* named templates: none */
    AT(p, DLG_TEMPLATE) = tid;
    AT(p, DLG_PARENT) = U32(parent);
    return dialog_start(p, (int)tid) != NULL;
}

int DialogDoModal(void *vp)
{
    uint8_t *p = vp;
    Win *w = dialog_start(p, (int)AT(p, DLG_TEMPLATE));
    if (!w) return -1;
    if (nmodal < 32) modal[nmodal++] = p;
    console_loop(p);
    for (int i = nmodal - 1; i >= 0; i--)
        if (modal[i] == p) {
            memmove(&modal[i], &modal[i + 1], (nmodal - i - 1) * sizeof modal[0]);
            nmodal--;
            break;
        }
    if (AT(p, 32)) {
        int fn = slot_fn(p, 5);
        if (fn) host_call(fn, 4, P(p), 0, 0, 0, 0);
        else WndDestroyWindow(p);
    }
    return w->result;
}

int DialogOnInitDialog(void *p)
{
    uint8_t *dx = low_alloc(16);
    AT(dx, 0) = U32(p);
    AT(dx, 4) = 0;
    int fn = slot_fn(p, 1);
    if (fn) host_call(fn, 6, P(p), P(dx), 0, 0, 0);
    low_free(dx);
    return 1;
}

void DialogOnOK(void *p) { dialog_end(p, 1); }
void DialogOnCancel(void *p) { dialog_end(p, 2); }

void DDX_Control(void *dx, int id, void *member)
{
    Win *c = find_child(win_of_obj(PTR(AT(dx, 0))), id);
    if (!c) {
        fprintf(stderr, "host: DDX_Control: no control %d in the dialog\n", id);
        return;
    }
    c->obj = member;
    AT(member, 32) = U32(c);
}

/* ---- tree control ---- */
static Win *tree_of(void *p)
{
    Win *w = win_of_obj(p);
    return w && w->cls == W_TREE && !w->destroyed ? w : NULL;
}

static int wcmp(const wchar *a, const wchar *b)
{
    while (*a && *a == *b) a++, b++;
    return (int)*a - (int)*b;
}

static void item_link(Item *par, Item *i, Item *before)
{
    i->parent = par;
    i->next = before;
    i->prev = before ? before->prev : par->last;
    if (i->prev) i->prev->next = i;
    else par->first = i;
    if (before) before->prev = i;
    else par->last = i;
}

void *TreeCtrlInsertItem(void *p, uint32_t mask, const wchar *text, int image, int selImage,
                         uint32_t state, uint32_t stateMask, int32_t lParam, void *hParent,
                         void *hAfter)
{
    Win *t = tree_of(p);
    uint32_t hp = U32(hParent), ha = U32(hAfter);
    (void)image; (void)selImage;
    if (!t) return NULL;
    Item *par = hp == 0 || hp == TVI_ROOT ? &t->root : item_of(t, hp);
    if (!par) return NULL;
    Item *i = low_alloc(sizeof *i), *before = NULL;
    i->magic = ITEM_MAGIC;
    i->tree = t;
    i->text = wdup((mask & TVIF_TEXT) && text ? text : wempty);
    i->lparam = (mask & TVIF_PARAM) ? lParam : 0;
    if (ha == TVI_FIRST) before = par->first;
    else if (ha == TVI_SORT)
        for (before = par->first; before && wcmp(before->text, i->text) <= 0; before = before->next) {}
    else if (ha != TVI_LAST && ha != 0) {
        Item *a = item_of(t, ha);
        before = a && a->parent == par ? a->next : NULL;
    }
    item_link(par, i, before);
    if ((mask & TVIF_STATE) && (state & stateMask & TVIS_SELECTED)) tree_select(t, i);
    return i;
}

static void item_delete(Win *t, Item *i)
{
    while (i->first) item_delete(t, i->first);
    if (i->prev) i->prev->next = i->next;
    else i->parent->first = i->next;
    if (i->next) i->next->prev = i->prev;
    else i->parent->last = i->prev;
    if (t->sel == i) t->sel = NULL;
    i->magic = 0;
    low_free(i->text);
    low_free(i);
}

int TreeCtrlDeleteItem(void *p, void *h)
{
    Win *t = tree_of(p);
    uint32_t hh = U32(h);
    if (!t) return 0;
    if (hh == TVI_ROOT || hh == 0) {
        while (t->root.first) item_delete(t, t->root.first);
        return 1;
    }
    Item *i = item_of(t, hh);
    if (!i) return 0;
    item_delete(t, i);
    return 1;
}

void *TreeCtrlGetItemText(void *p, void *out, void *h)
{
    Win *t = tree_of(p);
    Item *i = t ? item_of(t, U32(h)) : NULL;
    return ConstructStringW(out, i ? i->text : wempty);
}

int TreeCtrlSetItem(void *p, void *h, uint32_t mask, const wchar *text, int image, int selImage,
                    uint32_t state, uint32_t stateMask, int32_t lParam)
{
    Win *t = tree_of(p);
    Item *i = t ? item_of(t, U32(h)) : NULL;
    (void)image; (void)selImage;
    if (!i) return 0;
    if (mask & TVIF_TEXT) {
        low_free(i->text);
        i->text = wdup(text ? text : wempty);
    }
    if (mask & TVIF_PARAM) i->lparam = lParam;
    if ((mask & TVIF_STATE) && (stateMask & TVIS_SELECTED))
        tree_select(t, (state & TVIS_SELECTED) ? i : t->sel == i ? NULL : t->sel);
    return 1;
}

static Item *item_find(Item *par, const char *text)
{
    char buf[1024];
    for (Item *i = par->first; i; i = i->next) {
        if (strcmp(wtoutf8(i->text, buf, sizeof buf), text) == 0) return i;
        Item *f = item_find(i, text);
        if (f) return f;
    }
    return NULL;
}

/* ---- the console ---- */
static void print_items(Win *t, Item *par, int depth)
{
    char buf[1024];
    for (Item *i = par->first; i; i = i->next) {
        printf("    %*s%s%s\n", 2 * depth, "", t->sel == i ? "* " : "", wtoutf8(i->text, buf, sizeof buf));
        print_items(t, i, depth + 1);
    }
}

static void print_window(Win *w)
{
    char buf[1024];
    if (w->cls == W_DIALOG) printf("window \"%s\" (dialog %d)\n", wtoutf8(w->text, buf, sizeof buf), w->id);
    else printf("window \"%s\"\n", wtoutf8(w->text, buf, sizeof buf));
    for (Win *c = w->first; c; c = c->next) {
        if (!c->visible || c->destroyed) continue;
        printf("  %s %d", cls_names[c->cls], c->id);
        if (c->cls == W_CHECKBOX) printf(" [%c]", c->check == 1 ? 'x' : c->check ? '-' : ' ');
        if (c->cls != W_TREE) printf(" \"%s\"", wtoutf8(c->text, buf, sizeof buf));
        printf("%s\n", c->disabled ? " (disabled)" : "");
        if (c->cls == W_TREE) print_items(c, &c->root, 0);
    }
    ui_print_sysmenu(U32(w));
}

static Win *active_window(void)
{
    uint32_t owner = ui_popup_owner();
    if (owner) return win_of(owner);
    for (int i = nmodal - 1; i >= 0; i--) {
        Win *w = dialog_rec(modal[i]);
        if (w && !w->destroyed) return w;
    }
    return NULL;
}

static Win *find_control(int id)
{
    Win *c = find_child(active_window(), id);
    for (Win *w = all_first; !c && w; w = w->allnext)
        if (!w->parent && w->visible && !w->destroyed) c = find_child(w, id);
    return c;
}

static void send_to(Win *w, const char *what, uint32_t msg, uint32_t wp, int32_t lp)
{
    char buf[300];
    if (!w) {
        printf("no active window\n");
        return;
    }
    printf("%s -> %s\n", what, ui_win_label(U32(w), buf, sizeof buf));
    fflush(stdout);
    win_send(w, msg, wp, lp);
}

static void cmd_click(int id, const char *text)
{
    Win *c = find_control(id);
    char buf[1024];
    if (!c) {
        printf("no control %d\n", id);
        return;
    }
    if (c->cls == W_CHECKBOX || c->cls == W_BUTTON) {
        if (c->cls == W_CHECKBOX) {
            c->check = !c->check;
            printf("checkbox %d [%c]\n", id, c->check ? 'x' : ' ');
        } else printf("button %d\n", id);
        fflush(stdout);
        win_send(c->parent, WM_COMMAND, (uint32_t)id & 0xFFFF, P(c)); /* BN_CLICKED 0 */
    } else if (c->cls == W_TREE) {
        Item *i = text && *text ? item_find(&c->root, text) : c->sel;
        if (text && *text && !i) {
            printf("no item \"%s\" in tree %d\n", text, id);
            return;
        }
        Item *old = c->sel;
        tree_select(c, i);
        printf("tree %d * %s\n", id, i ? wtoutf8(i->text, buf, sizeof buf) : "(none)");
        fflush(stdout);
        uint8_t *nm = low_alloc(104); /* NMTREEVIEW */
        AT(nm, 0) = U32(c);
        AT(nm, 4) = (uint32_t)id;
        AT(nm, 8) = (uint32_t)NM_CLICK;
        AT(nm, 20) = U32(old);
        AT(nm, 56) = TVIF_TEXT | TVIF_PARAM;
        AT(nm, 60) = U32(i);
        AT(nm, 92) = i ? (uint32_t)i->lparam : 0;
        win_send(c->parent, WM_NOTIFY, (uint32_t)id, P(nm));
        low_free(nm);
    } else printf("%s %d takes no clicks\n", cls_names[c->cls], id);
}

static void run_command(char *line)
{
    char word[16] = "", rest[1024] = "";
    int n = 0, id = 0;
    sscanf(line, "%15s%n", word, &n);
    const char *arg = line + n;
    while (*arg == ' ' || *arg == '\t') arg++;
    printf("> %s\n", line);
    fflush(stdout);
    if (strcmp(word, "show") != 0 && strcmp(word, "cmd") != 0) ui_popup_close();
    if (strcmp(word, "show") == 0) {
        for (Win *w = all_first; w; w = w->allnext)
            if (!w->parent && w->visible && !w->destroyed) print_window(w);
        ui_print_tray();
        ui_print_popup();
        fflush(stdout);
        toolkit_print_state();
    } else if (strcmp(word, "cmd") == 0 && sscanf(arg, "%d", &id) == 1) {
        Win *w = active_window();
        ui_popup_close();
        snprintf(rest, sizeof rest, "WM_COMMAND %d", id);
        send_to(w, rest, WM_COMMAND, (uint32_t)id & 0xFFFF, 0);
    } else if (strcmp(word, "sys") == 0 && sscanf(arg, "%d", &id) == 1) {
        snprintf(rest, sizeof rest, "WM_SYSCOMMAND %d", id);
        send_to(active_window(), rest, WM_SYSCOMMAND, (uint32_t)id, 0);
    } else if (strcmp(word, "click") == 0 && sscanf(arg, "%d%n", &id, &n) == 1) {
        arg += n;
        while (*arg == ' ' || *arg == '\t') arg++;
        cmd_click(id, arg);
    } else if (strcmp(word, "tray") == 0 && !*arg) {
        uint32_t hwnd, msg, uid;
        if (!ui_tray_target(&hwnd, &msg, &uid)) printf("tray: none\n");
        else {
            send_to(win_of(hwnd), "tray: WM_RBUTTONUP", msg, uid, WM_RBUTTONUP);
            ui_print_popup();
        }
    } else if (strcmp(word, "close") == 0 && !*arg) {
        send_to(active_window(), "WM_CLOSE", WM_CLOSE, 0, 0);
    } else if (strncmp(line, "opc", 3) == 0 && (line[3] == 0 || line[3] == ' ' || line[3] == '\t')) {
        if (!toolkit_console(line)) printf("? %s\n", line);
    } else
        printf("? %s\n", line);
    fflush(stdout);
}

/* stdin, read without stdio so that poll tells the truth */
static char ibuf[8192];
static size_t ilen;
static int in_eof;

/* 1 a line, 0 none yet, -1 end of input */
static int read_line(char *out, size_t n, int timeout_ms)
{
    for (;;) {
        char *nl = memchr(ibuf, '\n', ilen);
        if (nl || (in_eof && ilen) || ilen == sizeof ibuf) {
            size_t k = nl ? (size_t)(nl - ibuf) : ilen, used = nl ? k + 1 : k;
            if (k >= n) k = n - 1;
            memcpy(out, ibuf, k);
            out[k] = 0;
            memmove(ibuf, ibuf + used, ilen - used);
            ilen -= used;
            while (k && (out[k - 1] == '\r' || out[k - 1] == ' ' || out[k - 1] == '\t')) out[--k] = 0;
            return 1;
        }
        if (in_eof) return -1;
        struct pollfd pfd = {0, POLLIN, 0};
        int r = poll(&pfd, 1, timeout_ms);
        if (r < 0 && errno == EINTR) return 0;
        if (r == 0) return 0;
        ssize_t got = read(0, ibuf + ilen, sizeof ibuf - ilen);
        if (got < 0 && (errno == EINTR || errno == EAGAIN)) return 0;
        if (got <= 0) in_eof = 1;
        else ilen += (size_t)got;
        timeout_ms = 0;
    }
}

static double now_s(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static int dialog_done(void *p)
{
    Win *w = dialog_rec(p);
    return !w || w->ended || w->destroyed;
}

int console_loop(void *dlg)
{
    char line[1024];
    double eof_at = 0;
    for (;;) {
        deliver_posted();
        if (dlg && dialog_done(dlg)) break;
        if (eof_at > 0) {
            if (now_s() - eof_at > 5.0) {
                fprintf(stderr, "host: the program did not end after the end of input\n");
                Win *w = dialog_rec(dlg);
                if (w && !w->ended) dialog_end(dlg, 2);
                break;
            }
            usleep(20000);
            continue;
        }
        int r = read_line(line, sizeof line, 20);
        if (r < 0) {
            /* End of input: a nested dialog is cancelled, the outermost gets the tray's exit. */
            eof_at = now_s();
            if (!dlg) break;
            int nested = nmodal > 0 && modal[0] != dlg;
            ui_popup_close();
            win_send(dialog_rec(dlg), WM_COMMAND, nested ? 2 : ID_APP_EXIT, 0);
            continue;
        }
        if (r == 0) continue;
        deliver_posted();
        char *s = line;
        while (*s == ' ' || *s == '\t') s++;
        if (*s) run_command(s);
    }
    Win *w = dialog_rec(dlg);
    return w ? w->result : 0;
}
