/* Stands in for gdi32.dll. Pens, brushes, regions and DCs are counters with what was set on them;
   bitmaps and DIB sections hold real pixel memory (common.c), which GetObject, Get/SetBitmapBits and
   BitBlt/StretchBlt between DCs holding bitmaps read and write. Other drawing draws nothing. */
#include "win32.h"

#define MIN(a, b) ((a) < (b) ? (a) : (b))
#define MAX(a, b) ((a) > (b) ? (a) : (b))

static int stock_kind(intptr_t h)
{
    intptr_t i = h - STOCK_BASE;
    if (i < 0 || i > STOCK_BITMAP) return 0;
    return i == STOCK_BITMAP ? K_BITMAP : i <= 5 || i == 18 ? K_BRUSH : i <= 8 || i == 19 ? K_PEN
         : i >= 10 && i != 15 && i <= 17 ? K_FONT : 0;
}

EXPORT intptr_t GetStockObject(int32_t i) { return i >= 0 && i < STOCK_BITMAP ? STOCK_BASE + i : 0; }
EXPORT intptr_t CreatePen(int32_t style, int32_t width, int32_t color) { Obj *o = obj_new(K_PEN); o->color = color; return o->h; }
EXPORT intptr_t CreateSolidBrush(int32_t color) { Obj *o = obj_new(K_BRUSH); o->color = color; return o->h; }
EXPORT intptr_t CreatePatternBrush(intptr_t bitmap) { return obj_new(K_BRUSH)->h; }
EXPORT BOOL DeleteObject(intptr_t h)
{
    Obj *o = obj_find(h, 0);
    if (o && o->kind == K_BITMAP) bmp_delete(o);
    else if (o && o->kind != K_DC && o->kind != K_MEMDC) obj_free(o);
    return h != 0;
}

EXPORT intptr_t CreateCompatibleDC(intptr_t hdc)
{
    return dc_new(K_MEMDC, 0)->h;
}
EXPORT BOOL DeleteDC(intptr_t hdc)
{
    Obj *d = obj_find(hdc, K_MEMDC);
    if (!d) d = obj_find(hdc, K_DC);
    if (d) obj_free(d);
    return d != 0;
}

static int region_type(RECT r) { return r.right > r.left && r.bottom > r.top ? 2 : 1; }

EXPORT intptr_t SelectObject(intptr_t hdc, intptr_t h)
{
    Obj *d = dc_get(hdc), *o = obj_find(h, 0);
    int kind = o ? o->kind : stock_kind(h);
    if (!d || !h) return 0;
    if (!kind) kind = bmp_get(h) ? K_BITMAP : K_FONT;   /* Mono's Font.ToHfont gives libgdiplus fonts */
    if (kind == K_REGION) { d->hasclip = 1; d->rc = o->rc; return region_type(o->rc); }
    if (kind > K_REGION) return 0;
    intptr_t old = d->sel[kind];
    d->sel[kind] = h;
    return old;
}
EXPORT intptr_t GetCurrentObject(intptr_t hdc, uint32_t kind)
{
    Obj *d = dc_get(hdc);
    return d && kind <= K_REGION ? d->sel[kind] : 0;
}

EXPORT int32_t SetBkColor(intptr_t hdc, int32_t color) { Obj *d = dc_get(hdc); if (!d) return -1; int32_t o = d->bk; d->bk = color; return o; }
EXPORT int32_t SetTextColor(intptr_t hdc, int32_t color) { Obj *d = dc_get(hdc); if (!d) return -1; int32_t o = d->text; d->text = color; return o; }
EXPORT int32_t SetBkMode(intptr_t hdc, int32_t mode) { Obj *d = dc_get(hdc); if (!d) return 0; int32_t o = d->bkmode; d->bkmode = mode; return o; }
EXPORT BOOL MoveToEx(intptr_t hdc, int32_t x, int32_t y, POINT *old)
{
    Obj *d = dc_get(hdc);
    if (!d) return 0;
    if (old) *old = d->pos;
    d->pos.x = x; d->pos.y = y;
    return 1;
}
EXPORT BOOL LineTo(intptr_t hdc, int32_t x, int32_t y) { return MoveToEx(hdc, x, y, 0); }

typedef struct { int32_t height, ascent, descent, inleading, exleading, avewidth, maxwidth, weight, overhang, aspectx, aspecty;
                 WCHAR first, last, deflt, brk; uint8_t italic, underlined, struckout, pitch, charset; } TEXTMETRICW;
EXPORT BOOL GetTextMetricsW(intptr_t hdc, TEXTMETRICW *tm)
{
    TEXTMETRICW t = { 13, 11, 2, 0, 0, 5, 11, 400, 0, 96, 96, 0x20, 0xFFFC, 0x1F, 0x20, 0, 0, 0, 0x27, 0 };
    *tm = t;
    return 1;
}

/* Regions are rectangles: combining keeps the bounding rectangle of the result. */
EXPORT intptr_t CreateRectRgn(int32_t l, int32_t t, int32_t r, int32_t b)
{
    Obj *o = obj_new(K_REGION);
    o->rc.left = l < r ? l : r; o->rc.right = l < r ? r : l; o->rc.top = t < b ? t : b; o->rc.bottom = t < b ? b : t;
    return o->h;
}
EXPORT BOOL SetRectRgn(intptr_t rgn, int32_t l, int32_t t, int32_t r, int32_t b)
{
    Obj *o = obj_find(rgn, K_REGION);
    if (!o) return 0;
    o->rc.left = l; o->rc.top = t; o->rc.right = r; o->rc.bottom = b;
    return 1;
}
EXPORT int32_t OffsetRgn(intptr_t rgn, int32_t x, int32_t y)
{
    Obj *o = obj_find(rgn, K_REGION);
    if (!o) return 0;
    o->rc.left += x; o->rc.right += x; o->rc.top += y; o->rc.bottom += y;
    return region_type(o->rc);
}
EXPORT int32_t CombineRgn(intptr_t dst, intptr_t src1, intptr_t src2, int32_t mode)
{
    Obj *d = obj_find(dst, K_REGION), *a = obj_find(src1, K_REGION), *b = obj_find(src2, K_REGION);
    if (!d || !a) return 0;
    RECT r = a->rc, s = b ? b->rc : r;
    if (mode == 1) {                                        /* RGN_AND */
        r.left = MAX(r.left, s.left); r.top = MAX(r.top, s.top); r.right = MIN(r.right, s.right); r.bottom = MIN(r.bottom, s.bottom);
    } else if (mode == 2 || mode == 3) {                    /* RGN_OR, RGN_XOR */
        r.left = MIN(r.left, s.left); r.top = MIN(r.top, s.top); r.right = MAX(r.right, s.right); r.bottom = MAX(r.bottom, s.bottom);
    } else if (mode == 4 && s.left <= r.left && s.top <= r.top && s.right >= r.right && s.bottom >= r.bottom)
        memset(&r, 0, sizeof r);                            /* RGN_DIFF that removes everything */
    if (region_type(r) == 1) memset(&r, 0, sizeof r);
    d->rc = r;
    return region_type(r);
}
EXPORT int32_t SelectClipRgn(intptr_t hdc, intptr_t rgn)
{
    Obj *d = dc_get(hdc), *o = obj_find(rgn, K_REGION);
    if (!d) return 0;
    d->hasclip = o != 0;
    if (o) d->rc = o->rc;
    return o ? region_type(o->rc) : 2;
}
EXPORT int32_t ExcludeClipRect(intptr_t hdc, int32_t l, int32_t t, int32_t r, int32_t b) { return dc_get(hdc) ? 3 : 0; }
EXPORT int32_t GetClipBox(intptr_t hdc, RECT *r)
{
    Obj *d = dc_get(hdc), *b;
    if (!d) return 0;
    memset(r, 0, sizeof *r);
    if (d->hasclip) *r = d->rc;
    else if ((b = bmp_get(d->sel[K_BITMAP]))) { r->right = b->width; r->bottom = b->height; }
    else if (d->hwnd) { RECT w = win_get(d->hwnd)->rc; r->right = w.right - w.left; r->bottom = w.bottom - w.top; }
    r->left -= d->org.x; r->right -= d->org.x; r->top -= d->org.y; r->bottom -= d->org.y;
    return region_type(*r);
}
EXPORT int32_t IntersectClipRect(intptr_t hdc, int32_t l, int32_t t, int32_t r, int32_t b)
{
    Obj *d = dc_get(hdc);
    if (!d) return 0;
    RECT c = { l + d->org.x, t + d->org.y, r + d->org.x, b + d->org.y };
    if (d->hasclip) {
        c.left = MAX(c.left, d->rc.left); c.top = MAX(c.top, d->rc.top); c.right = MIN(c.right, d->rc.right); c.bottom = MIN(c.bottom, d->rc.bottom);
    }
    d->hasclip = 1; d->rc = c;
    return region_type(c);
}
EXPORT BOOL OffsetViewportOrgEx(intptr_t hdc, int32_t x, int32_t y, POINT *old)
{
    Obj *d = dc_get(hdc);
    if (!d) return 0;
    if (old) *old = d->org;
    d->org.x += x; d->org.y += y;
    return 1;
}
/* SaveDC keeps a copy of the DC's state (selected objects, colours, clip, origin) for RestoreDC. */
EXPORT int32_t SaveDC(intptr_t hdc)
{
    Obj *d = dc_get(hdc), *s;
    if (!d) return 0;
    s = malloc(sizeof *s); *s = *d;
    d->saved = s;
    return ++d->level;
}
EXPORT BOOL RestoreDC(intptr_t hdc, int32_t level)
{
    Obj *d = dc_get(hdc);
    if (!d) return 0;
    if (level < 0) level += d->level + 1;
    if (level < 1 || level > d->level) return 0;
    while (d->level >= level) {
        Obj *s = d->saved;
        s->next = d->next;
        *d = *s;
        free(s);
    }
    return 1;
}

/* ---- bitmaps ---- */
typedef struct { uint32_t size; int32_t width, height; uint16_t planes, bitcount; uint32_t compression, sizeimage;
                 int32_t xppm, yppm; uint32_t used, important; } BITMAPINFOHEADER;
typedef struct { int32_t type, width, height, widthbytes; uint16_t planes, bitspixel; void *bits; } BITMAP;

EXPORT intptr_t CreateDIBSection(intptr_t hdc, const BITMAPINFOHEADER *bi, uint32_t usage, void **bits, intptr_t section, uint32_t offset)
{
    Obj *b = bmp_new(bi->width, bi->height < 0 ? -bi->height : bi->height, bi->bitcount, bi->height < 0);
    if (bits) *bits = b ? b->bits : 0;
    return b ? b->h : 0;
}
EXPORT int32_t GetObjectW(intptr_t h, int32_t size, void *out)
{
    Obj *b = bmp_get(h);
    BITMAP bm = { 0 };
    if (!b || !out) return b ? (int32_t)sizeof bm : 0;
    bm.width = b->width; bm.height = b->height; bm.widthbytes = b->stride; bm.planes = 1; bm.bitspixel = b->bpp; bm.bits = b->bits;
    if (size > (int32_t)sizeof bm) size = sizeof bm;
    memcpy(out, &bm, size);
    return size;
}

/* Get/SetBitmapBits use device-bitmap order: rows from the top, each a whole number of words. */
static int32_t bitmap_bits(intptr_t h, int32_t count, uint8_t *buf, int set)
{
    Obj *b = bmp_get(h);
    if (!b || !buf || count <= 0) return 0;
    int row = ((b->width * b->bpp + 15) / 16) * 2, done = 0, n;
    for (int y = 0; y < b->height && done < count; y++, done += n) {
        n = count - done < row ? count - done : row;
        if (set) memcpy(bmp_row(b, y), buf + done, n); else memcpy(buf + done, bmp_row(b, y), n);
    }
    if (set) bmp_push(b);
    return done;
}
EXPORT int32_t GetBitmapBits(intptr_t h, int32_t count, void *bits) { return bitmap_bits(h, count, bits, 0); }
EXPORT int32_t SetBitmapBits(intptr_t h, uint32_t count, const void *bits) { return bitmap_bits(h, count, (uint8_t *)bits, 1); }

EXPORT BOOL BitBlt(intptr_t hdc, int32_t x, int32_t y, int32_t w, int32_t h, intptr_t src, int32_t sx, int32_t sy, uint32_t rop)
{
    return rop == 0xCC0020 ? blit(hdc, x, y, w, h, src, sx, sy, w, h, BLT_COPY, 0) : 1;
}
EXPORT BOOL StretchBlt(intptr_t hdc, int32_t x, int32_t y, int32_t w, int32_t h, intptr_t src, int32_t sx, int32_t sy, int32_t sw, int32_t sh, uint32_t rop)
{
    return rop == 0xCC0020 ? blit(hdc, x, y, w, h, src, sx, sy, sw, sh, BLT_COPY, 0) : 1;
}
