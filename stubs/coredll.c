/* Stand-in for Windows CE's coredll.dll: only the calls the library makes, on the stand-in device
   of device.h. Built by gcc into libcoredll.so. */
#define _XOPEN_SOURCE 700
#include <errno.h>
#include <ftw.h>
#include <iconv.h>
#include <pthread.h>
#include <sys/stat.h>
#include <time.h>
#include "device.h"

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define REG_SZ 1
#define REG_DWORD 4

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000;
    return 1;
}

int QueryPerformanceCounter(int64_t *counter)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    *counter = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
    return 1;
}

typedef struct { uint32_t dwStoreSize; uint32_t dwFreeSize; } STORE_INFORMATION;

static int64_t used_bytes;

static int add_file(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    if (type == FTW_F)
        used_bytes += st->st_size;
    return 0;
}

int GetStoreInformation(STORE_INFORMATION *info)
{
    const char *size = getenv("DEVICE_STORE_SIZE");
    int64_t store = size && *size ? strtoll(size, NULL, 10) : 33554432;
    used_bytes = 0;
    nftw(device_root(), add_file, 16, FTW_PHYS);
    info->dwStoreSize = (uint32_t)store;
    info->dwFreeSize = (uint32_t)(store > used_bytes ? store - used_bytes : 0);
    return 1;
}

/* Open keys: handle i + 1 is the folder keys[i], NULL when free. */
static char **keys;
static uint32_t key_count;
static pthread_mutex_t keys_lock = PTHREAD_MUTEX_INITIALIZER;

static int key_path(uint32_t hKey, char *path, size_t size)
{
    int found = root_path(hKey, path, size);
    pthread_mutex_lock(&keys_lock);
    if (!found && hKey >= 1 && hKey <= key_count && keys[hKey - 1]) {
        snprintf(path, size, "%s", keys[hKey - 1]);
        found = 1;
    }
    pthread_mutex_unlock(&keys_lock);
    return found;
}

int RegOpenKeyEx(uint32_t hKey, const char *lpSubKey, int ulOptions, int samDesired, uint32_t *phkResult)
{
    char path[4096];
    struct stat st;
    uint32_t i;
    if (!key_path(hKey, path, sizeof path))
        return ERROR_INVALID_HANDLE;
    append_path(path, sizeof path, lpSubKey);
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
        return ERROR_FILE_NOT_FOUND;
    pthread_mutex_lock(&keys_lock);
    for (i = 0; i < key_count && keys[i]; i++)
        ;
    if (i == key_count)
        keys = realloc(keys, ++key_count * sizeof *keys);
    keys[i] = strdup(path);
    pthread_mutex_unlock(&keys_lock);
    *phkResult = i + 1;
    return ERROR_SUCCESS;
}

int RegQueryValueEx(uint32_t hKey, const char *lpValueName, void *lpReserved, int *lpType, uint8_t *lpData, int *lpcbData)
{
    char path[4096];
    char *text, *in;
    size_t length, inLeft, outLeft;
    uint8_t *buffer, *out;
    uint32_t dword;
    int type, size, result = ERROR_SUCCESS;
    iconv_t utf16;
    if (!key_path(hKey, path, sizeof path))
        return ERROR_INVALID_HANDLE;
    append_path(path, sizeof path, lpValueName);
    if (!(text = read_file(path, &length)))
        return ERROR_FILE_NOT_FOUND;
    out = buffer = malloc(length * 2 + 4);
    if (parse_dword(text, &dword)) {
        type = REG_DWORD;
        memcpy(buffer, &dword, size = 4);
    } else {
        type = REG_SZ;
        if (length > 0 && text[length - 1] == '\n')
            text[--length] = 0;
        in = text;
        inLeft = length + 1;
        outLeft = length * 2 + 4;
        utf16 = iconv_open("UTF-16LE", "UTF-8");
        iconv(utf16, &in, &inLeft, (char **)&out, &outLeft);
        iconv_close(utf16);
        size = (int)(out - buffer);
    }
    free(text);
    if (lpType)
        *lpType = type;
    if (lpData && *lpcbData < size)
        result = ERROR_MORE_DATA;
    else if (lpData)
        memcpy(lpData, buffer, size);
    *lpcbData = size;
    free(buffer);
    return result;
}

int RegCloseKey(uint32_t hKey)
{
    int result = ERROR_INVALID_HANDLE;
    pthread_mutex_lock(&keys_lock);
    if (hKey >= 1 && hKey <= key_count && keys[hKey - 1]) {
        free(keys[hKey - 1]);
        keys[hKey - 1] = NULL;
        result = ERROR_SUCCESS;
    } else if (is_root(hKey))
        result = ERROR_SUCCESS;
    pthread_mutex_unlock(&keys_lock);
    return result;
}

/* The device's RUNAT table, the file DEVICE_ROOT/RunAt: a line "event app" for each registration. */
int CeRunAppAtEvent(const char *pwszAppName, int lWhichEvent)
{
    char path[4096], *table, *line, *next, *app;
    size_t length, end, n;
    FILE *f;
    if (!pwszAppName || !*pwszAppName) {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    n = strlen(pwszAppName);
    mkdir(device_root(), 0777);
    snprintf(path, sizeof path, "%s/RunAt", device_root());
    if (lWhichEvent != 0) {
        if (!(f = fopen(path, "a")))
            return 0;
        fprintf(f, "%d %s\n", lWhichEvent, pwszAppName);
        return fclose(f) == 0;
    }
    if (!(table = read_file(path, &length)))
        return 1;
    if (!(f = fopen(path, "w"))) {
        free(table);
        return 0;
    }
    for (line = table; *line; line = next) {
        end = strcspn(line, "\n");
        next = line + end + (line[end] == '\n');
        app = memchr(line, ' ', end);
        if (!app || (size_t)(line + end - app - 1) != n || memcmp(app + 1, pwszAppName, n) != 0)
            fwrite(line, 1, next - line, f);
    }
    free(table);
    return fclose(f) == 0;
}
