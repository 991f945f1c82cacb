/* Stand-in device for the coredll and ossvcs stand-ins: its storage is one folder, DEVICE_ROOT
   or "device" in the current directory, and its registry lives under DEVICE_ROOT/Registry, a
   folder for each root key, a folder for each key and a file for each value. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static const char *device_root(void)
{
    const char *root = getenv("DEVICE_ROOT");
    return root && *root ? root : "device";
}

/* Whether hKey is one of the root keys, 0x80000000 to 0x80000003. */
static int is_root(uint32_t hKey)
{
    return hKey >= 0x80000000u && hKey <= 0x80000003u;
}

/* Writes the folder of the root key hKey to path; 0 for any other handle. */
static int root_path(uint32_t hKey, char *path, size_t size)
{
    static const char *names[] = { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS" };
    if (!is_root(hKey))
        return 0;
    snprintf(path, size, "%s/Registry/%s", device_root(), names[hKey - 0x80000000u]);
    return 1;
}

/* Appends "/" and name to path, with each '\' of name made '/'. */
static void append_path(char *path, size_t size, const char *name)
{
    size_t n = strlen(path);
    if (!name || !*name || n + 1 >= size)
        return;
    path[n++] = '/';
    for (; *name && n + 1 < size; name++)
        path[n++] = *name == '\\' ? '/' : *name;
    path[n] = 0;
}

/* Reads the whole file at path; NULL when there is none. The caller frees it. */
static char *read_file(const char *path, size_t *length)
{
    FILE *f = fopen(path, "rb");
    char *data = NULL;
    size_t n = 0, read;
    if (!f)
        return NULL;
    do {
        data = realloc(data, n + 4096 + 1);
        read = fread(data + n, 1, 4096, f);
        n += read;
    } while (read == 4096);
    if (ferror(f)) {
        free(data);
        data = NULL;
    } else
        data[n] = 0;
    fclose(f);
    *length = n;
    return data;
}

/* Whether data is a REG_DWORD value, text "dword:" and hex digits, as in .reg files. */
static int parse_dword(const char *data, uint32_t *value)
{
    char *end;
    if (strncmp(data, "dword:", 6) != 0 || !isxdigit((unsigned char)data[6]))
        return 0;
    *value = (uint32_t)strtoul(data + 6, &end, 16);
    return *end == 0 || strcmp(end, "\n") == 0 || strcmp(end, "\r\n") == 0;
}
