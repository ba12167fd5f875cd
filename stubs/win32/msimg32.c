/* Stands in for msimg32.dll: TransparentBlt and AlphaBlend between DCs holding bitmaps copy real pixels
   (common.c), the one leaving out the transparent colour, the other blending. */
#include "win32.h"

EXPORT BOOL TransparentBlt(intptr_t hdc, int32_t x, int32_t y, int32_t w, int32_t h, intptr_t src, int32_t sx, int32_t sy, int32_t sw, int32_t sh, uint32_t key)
{
    return blit(hdc, x, y, w, h, src, sx, sy, sw, sh, BLT_KEY, key);
}
EXPORT BOOL AlphaBlend(intptr_t hdc, int32_t x, int32_t y, int32_t w, int32_t h, intptr_t src, int32_t sx, int32_t sy, int32_t sw, int32_t sh, uint32_t blend)
{
    return blit(hdc, x, y, w, h, src, sx, sy, sw, sh, BLT_ALPHA, blend);
}
