/* Shared by the stand-in's files (see win32.h): the handle table, bitmaps with real pixel memory and
   the bridge to libgdiplus. Handles are counters, except bitmap handles: Mono's System.Drawing hands
   out libgdiplus images as HBITMAPs (Bitmap.GetHbitmap) and takes them back (Image.FromHbitmap), so
   every bitmap here is also a libgdiplus image. Its pixels live in the bitmap's own memory (32 bpp,
   bottom-up unless made top-down) and are written to the image after each change made here. */
#include <pthread.h>
#include "win32.h"

#define BUCKETS 4096
static Obj *table[BUCKETS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static intptr_t counter = 0x10000;

static unsigned slot(intptr_t h) { return (unsigned)(((uintptr_t)h >> 2) ^ ((uintptr_t)h >> 14)) % BUCKETS; }

Obj *obj_find(intptr_t h, int kind)
{
    Obj *o;
    pthread_mutex_lock(&lock);
    for (o = table[slot(h)]; o; o = o->next)
        if (o->h == h && (kind ? o->kind == kind : o->kind <= K_MEMDC)) break;
    pthread_mutex_unlock(&lock);
    return o;
}

Obj *obj_add(intptr_t h, int kind)
{
    Obj *o = calloc(1, sizeof(Obj));
    o->h = h; o->kind = kind;
    pthread_mutex_lock(&lock);
    o->next = table[slot(h)]; table[slot(h)] = o;
    pthread_mutex_unlock(&lock);
    return o;
}

Obj *obj_new(int kind)
{
    pthread_mutex_lock(&lock);
    intptr_t h = counter += 4;
    pthread_mutex_unlock(&lock);
    return obj_add(h, kind);
}

void obj_free(Obj *o)
{
    Obj **p;
    pthread_mutex_lock(&lock);
    for (p = &table[slot(o->h)]; *p; p = &(*p)->next)
        if (*p == o) { *p = o->next; break; }
    pthread_mutex_unlock(&lock);
    free(o->bits); free(o->name); free(o);
}

Obj *win_get(intptr_t hwnd)
{
    Obj *w = obj_find(hwnd, K_WINDOW);
    return w ? w : obj_add(hwnd, K_WINDOW);
}

static Obj *dc_init(Obj *d)
{
    d->bk = 0xFFFFFF; d->bkmode = 2;
    d->sel[K_PEN] = STOCK_BASE + 7; d->sel[K_BRUSH] = STOCK_BASE; d->sel[K_FONT] = STOCK_BASE + 13;
    d->sel[K_BITMAP] = STOCK_BASE + STOCK_BITMAP;
    return d;
}

Obj *dc_new(int kind, intptr_t hwnd)
{
    Obj *d = dc_init(obj_new(kind));
    d->hwnd = hwnd;
    return d;
}

Obj *dc_get(intptr_t hdc)
{
    Obj *d = obj_find(hdc, K_DC);
    if (!d) d = obj_find(hdc, K_MEMDC);
    return d || !hdc ? d : dc_init(obj_add(hdc, K_DC));
}

/* ---- libgdiplus ---- */
typedef struct { uint32_t width, height; int32_t stride, format; uint8_t *scan0; uintptr_t reserved; char more[128]; } BitmapData;
typedef struct { uint32_t version; void *callback; BOOL no_thread, no_codecs; } StartupInput;
int GdiplusStartup(uintptr_t *token, const StartupInput *input, void *output);
int GdipCreateBitmapFromScan0(int w, int h, int stride, int format, void *scan0, void **bitmap);
int GdipGetImageType(void *image, int *type);
int GdipGetImageWidth(void *image, uint32_t *w);
int GdipGetImageHeight(void *image, uint32_t *h);
int GdipBitmapLockBits(void *bitmap, void *rect, uint32_t flags, int format, BitmapData *data);
int GdipBitmapUnlockBits(void *bitmap, BitmapData *data);
int GdipDisposeImage(void *image);
#define ARGB32 0x26200A

static void gp_start(void)
{
    uintptr_t token; StartupInput in = { 1, 0, 0, 0 };
    GdiplusStartup(&token, &in, 0);
}

Obj *bmp_new(int w, int h, int bpp, int topdown)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    void *image = 0;
    if (w <= 0 || h <= 0) return 0;
    pthread_once(&once, gp_start);
    if (GdipCreateBitmapFromScan0(w, h, 0, ARGB32, 0, &image) != 0) return 0;
    Obj *b = obj_add((intptr_t)image, K_BITMAP);
    b->gp = 1; b->width = w; b->height = h; b->bpp = bpp ? bpp : 32; b->topdown = topdown;
    b->stride = ((w * b->bpp + 31) / 32) * 4;
    b->bits = calloc((size_t)b->stride, (size_t)h);
    bmp_push(b);
    return b;
}

/* A handle that is no object of ours but a pointer may be an image from Bitmap.GetHbitmap: it is
   taken in like a Windows HBITMAP from GDI+, a bottom-up 32 bpp DIB with premultiplied alpha. */
Obj *bmp_get(intptr_t h)
{
    Obj *b = obj_find(h, K_BITMAP);
    int type = 0; uint32_t w = 0, ht = 0; BitmapData data;
    if (b || (uintptr_t)h <= 0xFFFFFFFFu || (h & 7)) return b;
    if (GdipGetImageType((void *)h, &type) != 0 || type != 1) return 0;
    GdipGetImageWidth((void *)h, &w); GdipGetImageHeight((void *)h, &ht);
    memset(&data, 0, sizeof data);
    if (!w || !ht || GdipBitmapLockBits((void *)h, 0, 1, ARGB32, &data) != 0) return 0;
    b = obj_add(h, K_BITMAP);
    b->gp = 1; b->width = w; b->height = ht; b->bpp = 32; b->stride = w * 4;
    b->bits = malloc((size_t)b->stride * ht);
    for (int y = 0; y < (int)ht; y++) {
        uint32_t *src = (uint32_t *)(data.scan0 + (size_t)y * data.stride), *dst = (uint32_t *)bmp_row(b, y);
        for (int x = 0; x < (int)w; x++) {
            uint32_t p = src[x], a = p >> 24;
            dst[x] = (a << 24) | ((((p >> 16) & 255) * a / 255) << 16) | ((((p >> 8) & 255) * a / 255) << 8) | ((p & 255) * a / 255);
        }
    }
    GdipBitmapUnlockBits((void *)h, &data);
    return b;
}

uint8_t *bmp_row(Obj *b, int y)
{
    return b->bits + (size_t)(b->topdown ? y : b->height - 1 - y) * b->stride;
}

uint32_t bmp_px(Obj *b, int x, int y)
{
    uint8_t *r = bmp_row(b, y);
    if (b->bpp == 32) return ((uint32_t *)r)[x];
    if (b->bpp == 24) return 0xFF000000u | r[3 * x + 2] << 16 | r[3 * x + 1] << 8 | r[3 * x];
    return 0;
}

void bmp_setpx(Obj *b, int x, int y, uint32_t argb)
{
    uint8_t *r = bmp_row(b, y);
    if (b->bpp == 32) ((uint32_t *)r)[x] = argb;
    else if (b->bpp == 24) { r[3 * x] = argb; r[3 * x + 1] = argb >> 8; r[3 * x + 2] = argb >> 16; }
}

/* Image.FromHbitmap gives an opaque image on Windows, so the image gets the colours without alpha. */
void bmp_push(Obj *b)
{
    BitmapData data;
    memset(&data, 0, sizeof data);
    if (!b->gp || GdipBitmapLockBits((void *)b->h, 0, 2, ARGB32, &data) != 0) return;
    for (int y = 0; y < b->height; y++) {
        uint32_t *dst = (uint32_t *)(data.scan0 + (size_t)y * data.stride);
        for (int x = 0; x < b->width; x++) dst[x] = bmp_px(b, x, y) | 0xFF000000u;
    }
    GdipBitmapUnlockBits((void *)b->h, &data);
}

void bmp_delete(Obj *b)
{
    if (b->gp) GdipDisposeImage((void *)b->h);
    obj_free(b);
}

/* Copies pixels between the bitmaps selected into two DCs (stretching by nearest pixel, within the
   target's viewport origin and clip box); DCs without a bitmap (window DCs) take nothing. BLT_KEY leaves
   out the colour key arg (a COLORREF), BLT_ALPHA blends with arg as a BLENDFUNCTION. */
BOOL blit(intptr_t hdst, int dx, int dy, int dw, int dh, intptr_t hsrc, int sx, int sy, int sw, int sh,
          int mode, uint32_t arg)
{
    Obj *d = dc_get(hdst), *s = dc_get(hsrc), *db, *sb;
    if (!d || !s) return 0;
    db = bmp_get(d->sel[K_BITMAP]); sb = bmp_get(s->sel[K_BITMAP]);
    if (!db || !sb || dw <= 0 || dh <= 0 || sw <= 0 || sh <= 0) return 1;
    uint32_t key = (arg & 255) << 16 | (arg & 0xFF00) | ((arg >> 16) & 255);
    uint32_t sca = (arg >> 16) & 255, srcalpha = (arg >> 24) & 1;
    RECT c = { 0, 0, db->width, db->height };
    if (d->hasclip) c = d->rc;
    dx += d->org.x; dy += d->org.y; sx += s->org.x; sy += s->org.y;
    for (int y = 0; y < dh; y++) {
        int ty = dy + y, fy = sy + y * sh / dh;
        if (ty < 0 || ty >= db->height || ty < c.top || ty >= c.bottom || fy < 0 || fy >= sb->height) continue;
        for (int x = 0; x < dw; x++) {
            int tx = dx + x, fx = sx + x * sw / dw;
            if (tx < 0 || tx >= db->width || tx < c.left || tx >= c.right || fx < 0 || fx >= sb->width) continue;
            uint32_t p = bmp_px(sb, fx, fy);
            if (mode == BLT_KEY && (p & 0xFFFFFF) == key) continue;
            if (mode == BLT_ALPHA) {
                uint32_t q = bmp_px(db, tx, ty), a = srcalpha ? (p >> 24) * sca / 255 : sca, r = 0;
                for (int b = 0; b < 32; b += 8) {
                    uint32_t sc = (p >> b) & 255, dc = (q >> b) & 255;
                    r |= (srcalpha ? sc * sca / 255 + dc * (255 - a) / 255 : (sc * sca + dc * (255 - sca)) / 255) << b;
                }
                p = r;
            }
            bmp_setpx(db, tx, ty, p);
        }
    }
    bmp_push(db);
    return 1;
}
