/* Stands in for kernel32.dll: Windows 7 SP1 as the version; libraries "loaded" by name are module
   handles that remember the name (every Windows DLL named here is this library). */
#include <unistd.h>
#include <sys/syscall.h>
#include "win32.h"

typedef struct { uint32_t size, major, minor, build, platform; WCHAR csd[128];
                 uint16_t spmajor, spminor, suite; uint8_t product, reserved; } OSVERSIONINFOEXW;
EXPORT BOOL GetVersionExW(OSVERSIONINFOEXW *v)
{
    static const char sp[] = "Service Pack 1";
    v->major = 6; v->minor = 1; v->build = 7601; v->platform = 2;
    if (v->size >= 276) for (unsigned i = 0; i < sizeof sp; i++) v->csd[i] = sp[i];
    if (v->size >= 284) { v->spmajor = 1; v->spminor = 0; v->suite = 0x100; v->product = 1; }
    return 1;
}
EXPORT uint32_t GetCurrentThreadId(void) { return (uint32_t)syscall(SYS_gettid); }

EXPORT intptr_t LoadLibraryW(const WCHAR *name)
{
    Obj *m = obj_new(K_MODULE);
    int n = 0;
    while (name && name[n]) n++;
    m->name = calloc(n + 1, sizeof(WCHAR));
    if (n) memcpy(m->name, name, n * sizeof(WCHAR));
    return m->h;
}
/* Module 0 is the program: its path is that of the running process. */
EXPORT uint32_t GetModuleFileNameW(intptr_t module, WCHAR *buf, uint32_t size)
{
    Obj *m = obj_find(module, K_MODULE);
    char path[1024]; uint32_t n = 0;
    ssize_t len = module ? -1 : readlink("/proc/self/exe", path, sizeof path - 1);
    if (!size) return 0;
    if (m) while (m->name[n] && n < size - 1) { buf[n] = m->name[n]; n++; }
    for (ssize_t i = 0; i < len && n < size - 1; i++) buf[n++] = (uint8_t)path[i];
    buf[n] = 0;
    return n;
}
