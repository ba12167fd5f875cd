/* Stands in for user32.dll. Windows are those of Mono's own WinForms driver: each window handle gets a
   record on first use that holds what was set on it (window longs and procedure, position and size,
   scroll info, shown or hidden). A window procedure set with SetWindowLong(Ptr) is called by
   CallWindowProc and by SendMessage. EnumThreadWindows and GetWindow read the real window tree through
   libX11; the other window searches find nothing. System colours and metrics come from the classic
   table, drawing draws nothing. */
#include "win32.h"
#include <X11/Xlib.h>

int32_t hooked_syscolor(int32_t index, int32_t *color);   /* ssapihook.c */
int32_t hooked_metric(int32_t index, int32_t *value);

static const int32_t syscolors[31] = {
    0xC8D0D4, 0xA56E3A, 0x6A240A, 0x808080, 0xC8D0D4, 0xFFFFFF, 0x000000, 0x000000, 0x000000, 0xFFFFFF,
    0xC8D0D4, 0xC8D0D4, 0x808080, 0x6A240A, 0xFFFFFF, 0xC8D0D4, 0x808080, 0x808080, 0x000000, 0xC8D0D4,
    0xFFFFFF, 0x404040, 0xC8D0D4, 0x000000, 0xE1FFFF, 0xB5B5B5, 0x800000, 0xF0CAA6, 0xC0C0C0, 0x6A240A,
    0xC8D0D4 };

int32_t classic_metric(int32_t i)
{
    static const int32_t m[100] = {
        [0] = 1024, [1] = 768, [2] = 16, [3] = 16, [4] = 19, [5] = 1, [6] = 1, [7] = 3, [8] = 3, [9] = 16,
        [10] = 16, [11] = 32, [12] = 32, [13] = 32, [14] = 32, [15] = 19, [16] = 1024, [17] = 749, [19] = 1,
        [20] = 16, [21] = 16, [28] = 112, [29] = 27, [30] = 18, [31] = 18, [32] = 4, [33] = 4, [34] = 112,
        [35] = 27, [36] = 4, [37] = 4, [38] = 75, [39] = 75, [43] = 3, [45] = 2, [46] = 2, [47] = 160,
        [48] = 24, [49] = 16, [50] = 16, [51] = 16, [52] = 12, [53] = 15, [54] = 18, [55] = 18, [57] = 160,
        [58] = 24, [59] = 1036, [60] = 780, [61] = 1032, [62] = 776, [68] = 4, [69] = 4, [71] = 13, [72] = 13,
        [75] = 1, [78] = 1024, [79] = 768, [80] = 1, [81] = 1, [83] = 1, [84] = 1 };
    return i >= 0 && i < 100 ? m[i] : 0;
}

EXPORT intptr_t DefWindowProcW(intptr_t hwnd, int32_t msg, intptr_t wparam, intptr_t lparam) { return 0; }

/* Window longs by index, returning the old value; before a window procedure is set, GWL_WNDPROC (-4)
   holds DefWindowProc. */
static intptr_t win_long(intptr_t hwnd, int32_t index, int set, intptr_t value)
{
    Obj *w = win_get(hwnd);
    int i;
    for (i = 0; i < w->nlong && w->longidx[i] != index; i++) ;
    intptr_t old = i < w->nlong ? w->longval[i] : index == -4 ? (intptr_t)DefWindowProcW : 0;
    if (set && i < 16) {
        if (i == w->nlong) w->longidx[w->nlong++] = index;
        w->longval[i] = value;
    }
    return old;
}

EXPORT intptr_t CallWindowProcW(intptr_t proc, intptr_t hwnd, int32_t msg, intptr_t wparam, intptr_t lparam)
{
    return proc ? ((WNDPROC)proc)(hwnd, msg, wparam, lparam) : 0;
}
EXPORT intptr_t SendMessageW(intptr_t hwnd, int32_t msg, intptr_t wparam, intptr_t lparam)
{
    intptr_t proc = hwnd && obj_find(hwnd, K_WINDOW) ? win_long(hwnd, -4, 0, 0) : 0;
    return proc ? ((WNDPROC)proc)(hwnd, msg, wparam, lparam) : 0;
}
EXPORT BOOL PostMessageW(intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam) { return 1; }

EXPORT int32_t GetWindowLongW(intptr_t hwnd, int32_t index) { return (int32_t)win_long(hwnd, index, 0, 0); }
EXPORT int32_t SetWindowLongW(intptr_t hwnd, int32_t index, int32_t value) { return (int32_t)win_long(hwnd, index, 1, value); }
EXPORT intptr_t GetWindowLongPtrW(intptr_t hwnd, int32_t index) { return win_long(hwnd, index, 0, 0); }
EXPORT intptr_t SetWindowLongPtrW(intptr_t hwnd, int32_t index, intptr_t value) { return win_long(hwnd, index, 1, value); }
EXPORT int32_t GetClassLongW(intptr_t hwnd, int32_t index) { return 0; }

EXPORT BOOL IsWindow(intptr_t hwnd) { return hwnd != 0; }
EXPORT BOOL IsWindowVisible(intptr_t hwnd) { return hwnd && !win_get(hwnd)->hidden; }
EXPORT BOOL IsWindowEnabled(intptr_t hwnd) { return hwnd && !(win_long(hwnd, -16, 0, 0) & 0x08000000); }
EXPORT BOOL IsZoomed(intptr_t hwnd) { return hwnd && (win_get(hwnd)->zoomed || (win_long(hwnd, -16, 0, 0) & 0x01000000)); }
EXPORT BOOL ShowWindow(intptr_t hwnd, int32_t cmd)
{
    Obj *w = win_get(hwnd);
    BOOL was = !w->hidden;
    w->hidden = cmd == 0; w->zoomed = cmd == 3;
    return was;
}
EXPORT BOOL SetWindowPos(intptr_t hwnd, intptr_t after, int32_t x, int32_t y, int32_t cx, int32_t cy, uint32_t flags)
{
    Obj *w = win_get(hwnd);
    if (!(flags & 2)) { w->rc.right += x - w->rc.left; w->rc.bottom += y - w->rc.top; w->rc.left = x; w->rc.top = y; }
    if (!(flags & 1)) { w->rc.right = w->rc.left + cx; w->rc.bottom = w->rc.top + cy; }
    if (flags & 0x40) w->hidden = 0;
    if (flags & 0x80) w->hidden = 1;
    return 1;
}
EXPORT BOOL GetWindowRect(intptr_t hwnd, RECT *r) { *r = win_get(hwnd)->rc; return hwnd != 0; }
EXPORT BOOL GetClientRect(intptr_t hwnd, RECT *r)
{
    RECT w = win_get(hwnd)->rc;
    r->left = r->top = 0; r->right = w.right - w.left; r->bottom = w.bottom - w.top;
    return hwnd != 0;
}
EXPORT int32_t MapWindowPoints(intptr_t from, intptr_t to, POINT *pts, uint32_t n)
{
    int dx = (from ? win_get(from)->rc.left : 0) - (to ? win_get(to)->rc.left : 0);
    int dy = (from ? win_get(from)->rc.top : 0) - (to ? win_get(to)->rc.top : 0);
    for (uint32_t i = 0; i < n; i++) { pts[i].x += dx; pts[i].y += dy; }
    return (dx & 0xFFFF) | (dy << 16);
}
EXPORT BOOL ClientToScreen(intptr_t hwnd, POINT *p) { MapWindowPoints(hwnd, 0, p, 1); return 1; }
EXPORT BOOL ScreenToClient(intptr_t hwnd, POINT *p) { MapWindowPoints(0, hwnd, p, 1); return 1; }

EXPORT intptr_t GetParent(intptr_t hwnd) { return 0; }
EXPORT intptr_t GetAncestor(intptr_t hwnd, uint32_t flags) { return 0; }
EXPORT intptr_t GetFocus(void) { return 0; }
EXPORT intptr_t FindWindowExW(intptr_t parent, intptr_t after, const WCHAR *cls, const WCHAR *title) { return 0; }
EXPORT int32_t GetClassNameW(intptr_t hwnd, WCHAR *buf, int32_t size) { if (size > 0) buf[0] = 0; return 0; }
EXPORT int32_t GetWindowTextW(intptr_t hwnd, WCHAR *buf, int32_t size) { if (size > 0) buf[0] = 0; return 0; }
EXPORT int32_t GetWindowTextLengthW(intptr_t hwnd) { return 0; }

/* Mono's X11 driver gives each control a "whole" X window and, as its only child, a "client" window,
   which is the control's Handle. A form's whole window is a child of the root, a child control's is a
   child of its parent's client window. The tree is read on a connection of its own to the display that
   DISPLAY names, opened once; no display, no windows. A window that is gone by the time it is asked
   about gives an X error, which is ignored while these calls run. */
static Display *x_display(void)
{
    static Display *d; static int opened;
    if (!opened) { opened = 1; if (getenv("DISPLAY")) d = XOpenDisplay(NULL); }
    return d;
}
static int x_ignore(Display *d, XErrorEvent *e) { return 0; }
/* The window's children, bottom first as XQueryTree lists them (free with XFree), and its parent. */
static unsigned x_children(Window w, Window **kids, Window *parent)
{
    Window root, up = 0; unsigned n = 0;
    int (*old)(Display *, XErrorEvent *) = XSetErrorHandler(x_ignore);
    *kids = 0;
    if (!XQueryTree(x_display(), w, &root, &up, kids, &n)) { *kids = 0; n = 0; }
    XSetErrorHandler(old);
    if (parent) *parent = up;
    return n;
}
static Window x_client(Window whole)
{
    Window *kids, client = 0;
    if (x_children(whole, &kids, 0)) client = kids[0];
    if (kids) XFree(kids);
    return client;
}
/* The client window of the first whole window below index `from` in the list, topmost first. */
static intptr_t x_next_client(Window *kids, int from)
{
    for (int i = from - 1; i >= 0; i--) {
        Window client = x_client(kids[i]);
        if (client) return (intptr_t)client;
    }
    return 0;
}

static Window x_parent(Window w)
{
    Window *kids, parent = 0;
    x_children(w, &kids, &parent);
    if (kids) XFree(kids);
    return parent;
}

/* GW_CHILD (5): the topmost child; GW_HWNDNEXT (2): the next sibling below. */
EXPORT intptr_t GetWindow(intptr_t hwnd, uint32_t cmd)
{
    Window *kids, whole, container;
    intptr_t found = 0;
    unsigned n, i;
    if (!x_display() || !hwnd) return 0;
    if (cmd == 5) {
        n = x_children((Window)hwnd, &kids, 0);
        found = x_next_client(kids, n);
    } else if (cmd == 2) {
        whole = x_parent((Window)hwnd);
        container = whole ? x_parent(whole) : 0;
        if (!container) return 0;
        n = x_children(container, &kids, 0);
        for (i = 0; i < n && kids[i] != whole; i++) ;
        if (i < n) found = x_next_client(kids, i);
    } else
        return 0;
    if (kids) XFree(kids);
    return found;
}

/* The client window of each viewable top-level window, topmost first. */
typedef BOOL (*ENUMPROC)(intptr_t hwnd, intptr_t lparam);
EXPORT BOOL EnumThreadWindows(uint32_t thread, ENUMPROC proc, intptr_t lparam)
{
    Window *kids;
    XWindowAttributes attributes;
    if (!x_display()) return 1;
    unsigned n = x_children(DefaultRootWindow(x_display()), &kids, 0);
    for (int i = (int)n - 1; i >= 0; i--) {
        int (*old)(Display *, XErrorEvent *) = XSetErrorHandler(x_ignore);
        int viewable = XGetWindowAttributes(x_display(), kids[i], &attributes) && attributes.map_state == IsViewable;
        XSetErrorHandler(old);
        Window client = viewable ? x_client(kids[i]) : 0;
        if (client && !proc((intptr_t)client, lparam)) break;
    }
    if (kids) XFree(kids);
    return 1;
}

static intptr_t capture;
EXPORT intptr_t SetCapture(intptr_t hwnd) { intptr_t old = capture; capture = hwnd; return old; }
EXPORT BOOL ReleaseCapture(void) { capture = 0; return 1; }
static intptr_t cursor;
EXPORT intptr_t SetCursor(intptr_t h) { intptr_t old = cursor; cursor = h; return old; }
EXPORT BOOL GetCursorPos(POINT *p) { p->x = p->y = 0; return 1; }
/* Each system cursor or icon has one handle, made on first use. */
static intptr_t loaded(intptr_t key)
{
    static intptr_t keys[64], handles[64]; static int n;
    for (int i = 0; i < n; i++) if (keys[i] == key) return handles[i];
    intptr_t h = obj_new(K_ICON)->h;
    if (n < 64) { keys[n] = key; handles[n++] = h; }
    return h;
}
EXPORT intptr_t LoadCursorW(intptr_t inst, intptr_t id) { return loaded(id * 2 + 1); }
EXPORT intptr_t LoadIconW(intptr_t inst, intptr_t id) { return loaded(id * 2); }
EXPORT BOOL DrawIconEx(intptr_t hdc, int32_t x, int32_t y, intptr_t icon, int32_t cx, int32_t cy, uint32_t step, intptr_t brush, uint32_t flags) { return 1; }

EXPORT BOOL TrackMouseEvent(void *tme) { return 1; }
static uintptr_t timers = 0x7000;
EXPORT uintptr_t SetTimer(intptr_t hwnd, uintptr_t id, uint32_t elapse, void *proc) { return hwnd ? id : ++timers; }
EXPORT BOOL KillTimer(intptr_t hwnd, uintptr_t id) { return 1; }
EXPORT BOOL InvalidateRect(intptr_t hwnd, const RECT *r, BOOL erase) { return 1; }
EXPORT BOOL ValidateRect(intptr_t hwnd, const RECT *r) { return 1; }
EXPORT BOOL RedrawWindow(intptr_t hwnd, const RECT *r, intptr_t rgn, uint32_t flags) { return 1; }
EXPORT BOOL LockWindowUpdate(intptr_t hwnd) { return 1; }
EXPORT BOOL SetLayeredWindowAttributes(intptr_t hwnd, int32_t key, uint8_t alpha, uint32_t flags) { return 1; }
EXPORT int32_t SetWindowRgn(intptr_t hwnd, intptr_t rgn, BOOL redraw)
{
    Obj *r = obj_find(rgn, K_REGION);
    if (r) obj_free(r);
    return 1;
}
EXPORT void DisableProcessWindowsGhosting(void) { }

/* Window DCs hold no bitmap, so what is drawn on them goes nowhere. */
static intptr_t window_dc(intptr_t hwnd) { return dc_new(K_DC, hwnd)->h; }
EXPORT intptr_t GetDC(intptr_t hwnd) { return window_dc(hwnd); }
EXPORT intptr_t GetDCEx(intptr_t hwnd, intptr_t clip, uint32_t flags) { return window_dc(hwnd); }
EXPORT int32_t ReleaseDC(intptr_t hwnd, intptr_t hdc)
{
    Obj *d = obj_find(hdc, K_DC);
    if (d) obj_free(d);
    return d != 0;
}
typedef struct { intptr_t hdc; BOOL erase; RECT paint; BOOL restore, incupdate; uint8_t reserved[32]; } PAINTSTRUCT;
EXPORT intptr_t BeginPaint(intptr_t hwnd, PAINTSTRUCT *ps)
{
    memset(ps, 0, sizeof *ps);
    ps->hdc = window_dc(hwnd);
    GetClientRect(hwnd, &ps->paint);
    return ps->hdc;
}
EXPORT BOOL EndPaint(intptr_t hwnd, const PAINTSTRUCT *ps) { ReleaseDC(hwnd, ps->hdc); return 1; }
EXPORT int32_t FillRect(intptr_t hdc, const RECT *r, intptr_t brush) { return 1; }
EXPORT BOOL DrawFocusRect(intptr_t hdc, const RECT *r) { return 1; }
/* Text is measured as 13 pixels a line and 5 a character (MS Sans Serif 8 pt). */
EXPORT int32_t DrawTextW(intptr_t hdc, const WCHAR *text, int32_t count, RECT *r, uint32_t format)
{
    int lines = 1, width = 0, w = 0;
    for (int i = 0; count < 0 ? text[i] != 0 : i < count; i++) {
        if (text[i] == '\n' && !(format & 0x20)) { lines++; w = 0; } else if (++w > width) width = w;
    }
    if (format & 0x400) { r->right = r->left + width * 5; r->bottom = r->top + lines * 13; }
    return lines * 13;
}

EXPORT uint32_t GetSysColor(int32_t index)
{
    int32_t c;
    if (hooked_syscolor(index, &c)) return c;
    return index >= 0 && index < 31 ? syscolors[index] : 0;
}
EXPORT int32_t GetSystemMetrics(int32_t index)
{
    int32_t v;
    return hooked_metric(index, &v) ? v : classic_metric(index);
}
typedef struct { uint32_t size; int32_t minanimate; } ANIMATIONINFO;
EXPORT BOOL SystemParametersInfoW(uint32_t action, uint32_t param, void *pv, uint32_t winini)
{
    if (action == 0x48 && pv) { ((ANIMATIONINFO *)pv)->minanimate = 1; return 1; }
    return 0;
}

EXPORT intptr_t GetSystemMenu(intptr_t hwnd, BOOL revert)
{
    Obj *w = win_get(hwnd);
    if (!w->menu) w->menu = obj_new(K_MENU)->h;
    return revert ? 0 : w->menu;
}
EXPORT uint32_t GetMenuState(intptr_t menu, uint32_t id, uint32_t flags) { return 0; }
EXPORT BOOL GetMenuItemRect(intptr_t hwnd, intptr_t menu, uint32_t item, RECT *r) { memset(r, 0, sizeof *r); return 0; }
EXPORT BOOL GetMenuBarInfo(intptr_t hwnd, int32_t object, int32_t item, void *info) { return 0; }

typedef struct { uint32_t size, mask; int32_t min, max; uint32_t page; int32_t pos, trackpos; } SCROLLINFO;
EXPORT int32_t SetScrollInfo(intptr_t hwnd, int32_t bar, const SCROLLINFO *si, BOOL redraw)
{
    Obj *w = win_get(hwnd);
    int b = bar >= 0 && bar < 3 ? bar : 2;
    int32_t *s = w->sb[b];
    if (si->mask & 1) { s[0] = si->min; s[1] = si->max; }
    if (si->mask & 2) s[2] = si->page;
    if (si->mask & 4) s[3] = si->pos;
    if (si->mask & 16) s[4] = si->trackpos;
    w->sbset[b] = 1;
    return s[3];
}
EXPORT BOOL GetScrollInfo(intptr_t hwnd, int32_t bar, SCROLLINFO *si)
{
    Obj *w = win_get(hwnd);
    int b = bar >= 0 && bar < 3 ? bar : 2;
    int32_t *s = w->sb[b];
    if (!w->sbset[b]) return 0;
    if (si->mask & 1) { si->min = s[0]; si->max = s[1]; }
    if (si->mask & 2) si->page = s[2];
    if (si->mask & 4) si->pos = s[3];
    if (si->mask & 16) si->trackpos = s[4];
    return 1;
}

EXPORT intptr_t CopyImage(intptr_t h, uint32_t type, int32_t cx, int32_t cy, uint32_t flags)
{
    Obj *s = type == 0 ? bmp_get(h) : 0, *d;
    if (!s) return type == 0 ? 0 : h;
    d = bmp_new(cx ? cx : s->width, cy ? cy : s->height, s->bpp, s->topdown);
    if (!d) return 0;
    for (int y = 0; y < d->height; y++)
        for (int x = 0; x < d->width; x++)
            bmp_setpx(d, x, y, bmp_px(s, x * s->width / d->width, y * s->height / d->height));
    bmp_push(d);
    if (flags & 8) bmp_delete(s);
    return d->h;
}
