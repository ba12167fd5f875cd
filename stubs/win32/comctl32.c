/* Stands in for comctl32.dll's image list calls: image lists hold 16 x 16 icons, drawing draws
   nothing. */
#include "win32.h"

EXPORT BOOL ImageList_Draw(intptr_t list, int32_t i, intptr_t hdc, int32_t x, int32_t y, uint32_t style) { return list != 0; }
EXPORT BOOL ImageList_GetIconSize(intptr_t list, int32_t *cx, int32_t *cy)
{
    *cx = *cy = list ? 16 : 0;
    return list != 0;
}
EXPORT int32_t ImageList_SetBkColor(intptr_t list, int32_t color) { return -1; }
