/* Stands in for uxtheme.dll: themes are on (as on Windows 7), theme data handles are counters, and
   theme drawing draws nothing. */
#include "win32.h"

EXPORT BOOL IsAppThemed(void) { return 1; }
EXPORT intptr_t OpenThemeData(intptr_t hwnd, const WCHAR *classes) { return obj_new(K_THEME)->h; }
EXPORT int32_t CloseThemeData(intptr_t theme)
{
    Obj *t = obj_find(theme, K_THEME);
    if (t) obj_free(t);
    return 0;
}
EXPORT int32_t SetWindowTheme(intptr_t hwnd, const WCHAR *app, const WCHAR *ids) { return 0; }
