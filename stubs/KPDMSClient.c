/* Zastępstwo biblioteki klienta serwera DMS (KPDMSClient.dll) dla KpDms: zamiast serwera DMS
   magazyn plików w folderze DmsStore obok biblioteki; plik wersji dokumentu zapisywany jest
   pod nazwą równą jej identyfikatorowi. Kody zwracane jak w DmsReturnType. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <libgen.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

enum
{
    DMS_OK = 0,
    DMS_GENERIC_ERROR = 1,
    DMS_FILE_ALREADY_EXISTS = 5,
    DMS_FILE_OPERATION_FAILED = 7,
    DMS_FILE_OPERATION_FAILED_NO_PERMISSION = 8,
    DMS_INVALID_TOKEN = 9,
    DMS_INVALID_DATABASE = 10
};

#define MAX_TOKENS 256
static char active[MAX_TOKENS];
static int lastToken;

/* Ścieżka folderu DmsStore obok tej biblioteki, z dołączoną nazwą pliku (lub bez, gdy name == NULL) */
static void storePath(char *path, size_t size, const char *name)
{
    Dl_info info;
    char library[4096];
    dladdr((void *)storePath, &info);
    strncpy(library, info.dli_fname, sizeof library - 1);
    library[sizeof library - 1] = 0;
    snprintf(path, size, "%s/DmsStore%s%s", dirname(library), name ? "/" : "", name ? name : "");
}

static int isActive(int token)
{
    return token > 0 && token <= lastToken && active[token];
}

int DllDmsLogin(const char *login, int loginLength, const char *password, int passwordLength,
                const char *kpDbPath, int kpDbPathLength, int *token)
{
    if (lastToken + 1 >= MAX_TOKENS)
        return DMS_GENERIC_ERROR;
    *token = ++lastToken;
    active[*token] = 1;
    return access(kpDbPath, F_OK) == 0 ? DMS_OK : DMS_INVALID_DATABASE;
}

int DllDmsLogout(int token)
{
    if (!isActive(token))
        return DMS_INVALID_TOKEN;
    active[token] = 0;
    return DMS_OK;
}

int DllDmsCheckSave(int token)
{
    char store[4096];
    if (!isActive(token))
        return DMS_INVALID_TOKEN;
    storePath(store, sizeof store, NULL);
    mkdir(store, 0777);
    return access(store, W_OK) == 0 ? DMS_OK : DMS_FILE_OPERATION_FAILED_NO_PERMISSION;
}

int DllDmsWrite(int token, int versionId, const char *filePath, int filePathLength)
{
    char target[4096], name[16], buffer[65536];
    size_t count;
    FILE *in, *out;
    if (!isActive(token))
        return DMS_INVALID_TOKEN;
    if (!(in = fopen(filePath, "rb")))
        return DMS_FILE_OPERATION_FAILED;
    snprintf(name, sizeof name, "%d", versionId);
    storePath(target, sizeof target, name);
    if (!(out = fopen(target, "wbx")))
    {
        fclose(in);
        return errno == EEXIST ? DMS_FILE_ALREADY_EXISTS : DMS_FILE_OPERATION_FAILED;
    }
    while ((count = fread(buffer, 1, sizeof buffer, in)) > 0)
        fwrite(buffer, 1, count, out);
    fclose(in);
    return fclose(out) == 0 ? DMS_OK : DMS_FILE_OPERATION_FAILED;
}
