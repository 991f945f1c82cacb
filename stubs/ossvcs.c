/* Stand-in for Windows Mobile's ossvcs.dll registry notifications (ordinals #341 and #343): a
   thread of its own reads the watched value's file, in the registry of device.h, about every
   100 ms, and sends the window's message when its content changes. Built by gcc into
   libossvcs.so, its two functions renamed to "#341" and "#343" by objcopy. */
#include <pthread.h>
#include <unistd.h>
#include "device.h"

#define S_OK 0
#define E_INVALIDARG ((int32_t)0x80070057)

/* The window procedure at a MessageWindow stand-in's Hwnd. */
typedef intptr_t (*WindowProcedure)(void *hWnd, int msg, intptr_t wParam, intptr_t lParam);

typedef struct {
    pthread_t thread;
    char path[4096];
    WindowProcedure hWnd;
    uint32_t msg;
    int32_t userData;
    char *content;      /* the file's last content, NULL while there is no file */
    size_t length;
    volatile int closed;
} Watch;

/* Reads the file; returns whether its content differs from the last one read. */
static int changed(Watch *watch)
{
    size_t length = 0;
    char *content = read_file(watch->path, &length);
    int differs = !content != !watch->content
        || (content && (length != watch->length || memcmp(content, watch->content, length) != 0));
    free(watch->content);
    watch->content = content;
    watch->length = length;
    return differs;
}

static void *watch_value(void *arg)
{
    Watch *watch = arg;
    uint32_t value;
    while (!watch->closed) {
        usleep(100000);
        if (!watch->closed && changed(watch)) {
            if (!watch->content || !parse_dword(watch->content, &value))
                value = 0;
            watch->hWnd(watch->hWnd, (int)watch->msg, watch->userData, value);
        }
    }
    /* Closed from inside the window procedure: this thread was detached and frees its own watch. */
    if (watch->closed == 2) {
        free(watch->content);
        free(watch);
    }
    return NULL;
}

int32_t RegistryNotifyWindow(uint32_t hKey, const char *pszSubKey, const char *pszValueName, void *hWnd,
                             uint32_t msg, int32_t dwUserData, void *pCondition, void **phNotify)
{
    Watch *watch = calloc(1, sizeof *watch);
    if (!hWnd || !root_path(hKey, watch->path, sizeof watch->path)) {
        free(watch);
        return E_INVALIDARG;
    }
    append_path(watch->path, sizeof watch->path, pszSubKey);
    append_path(watch->path, sizeof watch->path, pszValueName);
    watch->hWnd = (WindowProcedure)hWnd;
    watch->msg = msg;
    watch->userData = dwUserData;
    changed(watch);
    pthread_create(&watch->thread, NULL, watch_value, watch);
    *phNotify = watch;
    return S_OK;
}

int32_t RegistryCloseNotification(void *hNotify)
{
    Watch *watch = hNotify;
    if (pthread_equal(pthread_self(), watch->thread)) {
        pthread_detach(watch->thread);
        watch->closed = 2;
    } else {
        watch->closed = 1;
        pthread_join(watch->thread, NULL);
        free(watch->content);
        free(watch);
    }
    return S_OK;
}
