/* Stands in for dwmapi.dll: desktop composition is off (Windows 7 Basic); the calls succeed. */
#include "win32.h"

typedef struct { int32_t left, right, top, bottom; } MARGINS;
EXPORT int32_t DwmIsCompositionEnabled(BOOL *enabled) { *enabled = 0; return 0; }
EXPORT int32_t DwmSetWindowAttribute(intptr_t hwnd, uint32_t attr, const void *value, uint32_t size) { return 0; }
EXPORT int32_t DwmExtendFrameIntoClientArea(intptr_t hwnd, const MARGINS *margins) { return 0; }
