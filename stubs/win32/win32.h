/* Shared declarations of the stand-in for the Windows DLLs (user32, gdi32, uxtheme, dwmapi, comctl32,
   kernel32, msimg32 and the library's API-hook DLL ssapihook): Win32 types, the handle table and the
   bitmaps that common.c keeps for all of them. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
typedef int32_t BOOL;
typedef uint16_t WCHAR;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;
typedef intptr_t (*WNDPROC)(intptr_t hwnd, int32_t msg, intptr_t wparam, intptr_t lparam);

/* Win32 object types (OBJ_*) for GDI objects, then the kinds only the stand-in knows. */
enum { K_PEN = 1, K_BRUSH = 2, K_DC = 3, K_FONT = 6, K_BITMAP = 7, K_REGION = 8, K_MEMDC = 10,
       K_WINDOW = 20, K_THEME, K_ICON, K_MENU, K_MODULE };
#define STOCK_BASE 0x8000      /* GetStockObject(i) = STOCK_BASE + i */
#define STOCK_BITMAP 21        /* the 1x1 bitmap a new memory DC holds */

typedef struct Obj {
    intptr_t h; int kind; struct Obj *next;
    int32_t color;                                   /* pen, brush */
    int32_t width, height, bpp, stride, topdown;     /* bitmap */
    uint8_t *bits; int gp;                           /* pixel memory; handle is a libgdiplus image */
    intptr_t sel[K_REGION + 1], hwnd;                /* DC: selected objects by kind, its window */
    int32_t text, bk, bkmode; POINT pos, org; int hasclip;
    RECT rc;                                         /* region, DC clip (device), window rect */
    int level; struct Obj *saved;                    /* DC: SaveDC stack */
    int32_t longidx[16]; intptr_t longval[16]; int nlong;  /* window: Get/SetWindowLong store */
    intptr_t menu; int hidden, zoomed, sbset[3];
    int32_t sb[3][5];                                /* window: SCROLLINFO nMin nMax nPage nPos nTrackPos per bar */
    WCHAR *name;                                     /* module file name */
} Obj;

Obj *obj_find(intptr_t h, int kind);                 /* kind 0: any GDI object */
Obj *obj_add(intptr_t h, int kind);
Obj *obj_new(int kind);
void obj_free(Obj *o);
Obj *win_get(intptr_t hwnd);                         /* a window's record, made on first use */
Obj *dc_new(int kind, intptr_t hwnd);                /* K_DC of a window or K_MEMDC */
Obj *dc_get(intptr_t hdc);                           /* a DC's record; unknown DCs get one */

Obj *bmp_new(int w, int h, int bpp, int topdown);
Obj *bmp_get(intptr_t h);                            /* own bitmaps and libgdiplus images */
uint8_t *bmp_row(Obj *b, int y);                     /* row y counted from the top */
uint32_t bmp_px(Obj *b, int x, int y);               /* as 0xAARRGGBB */
void bmp_setpx(Obj *b, int x, int y, uint32_t argb);
void bmp_push(Obj *b);                               /* pixels to the libgdiplus image */
void bmp_delete(Obj *b);                             /* frees the bitmap and its image */

enum { BLT_COPY, BLT_KEY, BLT_ALPHA };
BOOL blit(intptr_t hdst, int dx, int dy, int dw, int dh, intptr_t hsrc, int sx, int sy, int sw, int sh,
          int mode, uint32_t arg);

int32_t classic_metric(int32_t index);               /* user32.c */
