/* Zastępstwo kernel32.dll (Windows) dla KpDms pod Mono: LoadLibraryEx, GetProcAddress i FreeLibrary
   przez dlopen, dlsym i dlclose. Mono kieruje do niej kernel32.dll wpisem dllmap
   w ELDETEC.KP.DmsImport.KpDms.dll.config. */
#include <dlfcn.h>

void *LoadLibraryEx(const char *path, void *file, unsigned flags)
{
    return dlopen(path, RTLD_NOW);
}

void *GetProcAddress(void *library, const char *name)
{
    return dlsym(library, name);
}

int FreeLibrary(void *library)
{
    return dlclose(library) == 0;
}
