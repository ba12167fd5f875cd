/* Stands in for the library's API-hook DLL (ssapihook.dll, entry points ssapihook_1 ... 17). It hooks
   nothing: it records what it is given (the flags allowed, this thread's hook mask, the handlers, the
   skin's system colours and metrics, the windows and themes hooked) and hands it back where Windows
   would show it: GetSysColor and GetSystemMetrics give the skin's colours and metrics while this
   thread's mask holds GETSYSCOLOR or GETSYSTEMMETRICS, and ssapihook_14 gives the real (unskinned)
   system metric. */
#include "win32.h"

#define GETSYSCOLOR 0x20
#define GETSYSTEMMETRICS 0x80
typedef struct { void *handler[9]; } APIHOOKHANDLER;   /* scroll bar, edge, frame control, theme handlers */

static int32_t allowed, colors[31], hascolors, metric_index[64], metric_value[64], nmetrics, license, menubar;
static __thread int32_t mask;
static void *callwndproc;
static APIHOOKHANDLER handlers;
typedef struct { intptr_t key; int32_t kind, color; } Hooked;   /* kind 11, 12: window; 15, 16, 17: theme */
static Hooked hooked[256];
static int nhooked;

static BOOL record(intptr_t key, int32_t kind, int32_t color, BOOL on)
{
    int i;
    for (i = 0; i < nhooked && !(hooked[i].key == key && hooked[i].kind == kind); i++) ;
    if (on && i == nhooked && nhooked < 256) nhooked++;
    if (on && i < nhooked) { hooked[i].key = key; hooked[i].kind = kind; hooked[i].color = color; }
    if (!on && i < nhooked) hooked[i] = hooked[--nhooked];
    return 1;
}

int32_t hooked_syscolor(int32_t index, int32_t *color)
{
    if (!hascolors || !(mask & allowed & GETSYSCOLOR) || index < 0 || index >= 31) return 0;
    *color = colors[index];
    return 1;
}

int32_t hooked_metric(int32_t index, int32_t *value)
{
    for (int i = 0; i < nmetrics && (mask & allowed & GETSYSTEMMETRICS); i++)
        if (metric_index[i] == index) { *value = metric_value[i]; return 1; }
    return 0;
}

EXPORT BOOL ssapihook_1(int32_t flags) { allowed = flags; mask = 0; return 1; }
EXPORT BOOL ssapihook_2(void)
{
    allowed = mask = hascolors = menubar = nhooked = nmetrics = 0;
    callwndproc = 0; memset(&handlers, 0, sizeof handlers);
    return 1;
}
EXPORT BOOL ssapihook_3(int32_t flags) { mask = flags; return 1; }
EXPORT BOOL ssapihook_4(void *handler) { callwndproc = handler; return handler != 0; }
EXPORT BOOL ssapihook_5(void) { BOOL was = callwndproc != 0; callwndproc = 0; return was; }
EXPORT BOOL ssapihook_6(const APIHOOKHANDLER *h) { handlers = *h; return 1; }
EXPORT BOOL ssapihook_7(void) { memset(&handlers, 0, sizeof handlers); mask = 0; return 1; }
EXPORT BOOL ssapihook_8(const int32_t *c) { memcpy(colors, c, sizeof colors); hascolors = 1; return 1; }
EXPORT BOOL ssapihook_9(int32_t index, int32_t value)
{
    int i;
    for (i = 0; i < nmetrics && metric_index[i] != index; i++) ;
    if (i == nmetrics && nmetrics < 64) nmetrics++;
    if (i < nmetrics) { metric_index[i] = index; metric_value[i] = value; }
    return 1;
}
EXPORT BOOL ssapihook_10(uint32_t code) { license = (int32_t)code; return 1; }
EXPORT BOOL ssapihook_11(intptr_t hwnd, BOOL on) { return record(hwnd, 11, 0, on); }
EXPORT BOOL ssapihook_12(intptr_t hwnd, BOOL on) { return record(hwnd, 12, 0, on); }
EXPORT BOOL ssapihook_13(BOOL on) { menubar = on; return 1; }
EXPORT int32_t ssapihook_14(int32_t index) { return classic_metric(index); }
EXPORT BOOL ssapihook_15(intptr_t theme, BOOL on) { return record(theme, 15, 0, on); }
EXPORT BOOL ssapihook_16(intptr_t theme, int32_t color, BOOL on) { return record(theme, 16, color, on); }
EXPORT BOOL ssapihook_17(intptr_t theme, int32_t color, BOOL on) { return record(theme, 17, color, on); }
