/*
 * Stand-in for the Windows calls Module1 makes (setupapi, kernel32, user32), which Linux lacks,
 * and for the device itself. Built into libsetupapi.so, libkernel32.so and libuser32.so.
 *
 * The attached HID devices are the files in the folder named by STUB_HID_DEVICES, one file per
 * device interface, its name the interface path. Enumeration reads the folder at the call, so
 * creating or deleting a file plugs or unplugs a device. CreateFileW opens a device's file and
 * WriteFile appends to it, so the file holds every command the device received, in order.
 * A registered window is told of each file created or deleted there by a WM_DEVICECHANGE, posted
 * through the X server as Mono's Windows Forms posts its own messages.
 */
#include <dirent.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/inotify.h>
#include <unistd.h>
#include <xcb/xcb.h>

typedef int BOOL;

/* A device information set: the full paths of the device files found. */
struct device_list {
    int count;
    char **paths;
};

/* SP_DEVICE_INTERFACE_DATA: cbSize, InterfaceClassGuid, Flags, Reserved (the path's index). */
struct interface_data {
    uint32_t cbSize;
    uint8_t guid[16];
    uint32_t flags;
    uintptr_t reserved;
};

void *SetupDiGetClassDevsW(const void *guid, const uint16_t *enumerator, void *parent, uint32_t flags)
{
    struct device_list *list = calloc(1, sizeof *list);
    const char *folder = getenv("STUB_HID_DEVICES");
    DIR *dir = folder ? opendir(folder) : NULL;
    struct dirent *entry;
    while (dir && (entry = readdir(dir)) != NULL) {
        if (entry->d_name[0] == '.')
            continue;
        list->paths = realloc(list->paths, (list->count + 1) * sizeof *list->paths);
        list->paths[list->count] = malloc(strlen(folder) + strlen(entry->d_name) + 2);
        strcat(strcat(strcpy(list->paths[list->count], folder), "/"), entry->d_name);
        list->count++;
    }
    if (dir)
        closedir(dir);
    return list;
}

BOOL SetupDiEnumDeviceInterfaces(void *set, void *devinfo, const void *guid, uint32_t index, struct interface_data *data)
{
    struct device_list *list = set;
    if (index >= (uint32_t)list->count)
        return 0;
    data->reserved = index;
    return 1;
}

/* The detail block: cbSize (4 bytes), then the path as UTF-16. */
BOOL SetupDiGetDeviceInterfaceDetailW(void *set, struct interface_data *data, uint8_t *detail, uint32_t size, uint32_t *required, void *devinfo)
{
    const char *path = ((struct device_list *)set)->paths[data->reserved];
    uint32_t length = strlen(path);
    uint32_t needed = 4 + 2 * (length + 1);
    if (required)
        *required = needed;
    if (detail == NULL || size < needed)
        return 0;
    uint16_t *name = (uint16_t *)(detail + 4);
    for (uint32_t i = 0; i <= length; i++)
        name[i] = (unsigned char)path[i];
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(void *set)
{
    struct device_list *list = set;
    for (int i = 0; i < list->count; i++)
        free(list->paths[i]);
    free(list->paths);
    free(list);
    return 1;
}

/* Returns the file descriptor, or -1 (INVALID_HANDLE_VALUE) when the file can't be opened. */
void *CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template)
{
    char path[4096];
    int i = 0;
    for (; name[i] && i < (int)sizeof path - 1; i++)
        path[i] = (char)name[i];
    path[i] = 0;
    return (void *)(intptr_t)open(path, O_WRONLY | O_APPEND);
}

BOOL WriteFile(void *file, const void *buffer, uint32_t count, uint32_t *written, void *overlapped)
{
    ssize_t done = write((int)(intptr_t)file, buffer, count);
    if (written)
        *written = done < 0 ? 0 : (uint32_t)done;
    return done == (ssize_t)count;
}

BOOL CloseHandle(void *handle)
{
    return close((int)(intptr_t)handle) == 0;
}

/* A device-change registration: the window told and the thread watching the device folder. */
struct registration {
    uint32_t window;
    int inotify;
    int watch;
    pthread_t thread;
};

static void *watch_devices(void *arg)
{
    struct registration *registration = arg;
    xcb_connection_t *connection = xcb_connect(NULL, NULL);
    const char *name = "_SWF_PostMessageAtom";
    xcb_intern_atom_reply_t *atom = xcb_intern_atom_reply(connection, xcb_intern_atom(connection, 0, strlen(name), name), NULL);
    char buffer[4096] __attribute__((aligned(8)));
    ssize_t length;
    while (atom && (length = read(registration->inotify, buffer, sizeof buffer)) > 0) {
        for (char *next = buffer; next < buffer + length;) {
            struct inotify_event *change = (struct inotify_event *)next;
            next += sizeof *change + change->len;
            if (change->mask & IN_IGNORED)
                goto done;
            /* hwnd, WM_DEVICECHANGE, DBT_DEVICEARRIVAL or DBT_DEVICEREMOVECOMPLETE, lParam */
            xcb_client_message_event_t message = {
                .response_type = XCB_CLIENT_MESSAGE, .format = 32,
                .window = registration->window, .type = atom->atom,
                .data.data32 = { registration->window, 0x0219, change->mask & (IN_CREATE | IN_MOVED_TO) ? 0x8000 : 0x8004 },
            };
            xcb_send_event(connection, 0, registration->window, 0, (const char *)&message);
            xcb_flush(connection);
        }
    }
done:
    free(atom);
    xcb_disconnect(connection);
    return NULL;
}

void *RegisterDeviceNotificationW(void *recipient, void *filter, uint32_t flags)
{
    struct registration *registration = calloc(1, sizeof *registration);
    const char *folder = getenv("STUB_HID_DEVICES");
    registration->window = (uint32_t)(uintptr_t)recipient;
    registration->inotify = inotify_init();
    registration->watch = folder ? inotify_add_watch(registration->inotify, folder, IN_CREATE | IN_DELETE | IN_MOVED_TO | IN_MOVED_FROM) : -1;
    if (registration->watch >= 0)
        pthread_create(&registration->thread, NULL, watch_devices, registration);
    return registration;
}

BOOL UnregisterDeviceNotification(void *handle)
{
    struct registration *registration = handle;
    if (registration->watch >= 0) {
        inotify_rm_watch(registration->inotify, registration->watch);
        pthread_join(registration->thread, NULL);
    }
    close(registration->inotify);
    free(registration);
    return 1;
}
