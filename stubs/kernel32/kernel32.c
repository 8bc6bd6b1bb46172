/*
 * Stand-in, off Windows, for the three kernel32.dll calls the vendor-library wrapper makes to
 * load its native library by path (043 SelbeNor.BravafenUtilsWrapper): LoadLibrary,
 * GetProcAddress and FreeLibrary, answered by the system's dynamic loader. Built as
 * libkernel32.so; SelbeNor.dll.config maps the wrapper's DllImport("kernel32.dll") to it.
 */
#include <dlfcn.h>

void *LoadLibrary(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
