/*
 * Stand-in for the Windows calls Module1 makes (setupapi, kernel32, user32), which Linux lacks,
 * and for the device itself. Built into libsetupapi.so, libkernel32.so and libuser32.so.
 *
 * The attached HID devices are the files in the folder named by STUB_HID_DEVICES, one file per
 * device interface, its name the interface path. Enumeration reads the folder at the call, so
 * creating or deleting a file plugs or unplugs a device. CreateFileW opens a device's file and
 * WriteFile appends to it, so the file holds every command the device received, in order.
 */
#include <dirent.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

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
    memcpy(data->guid, guid, sizeof data->guid);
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

void *RegisterDeviceNotificationW(void *recipient, void *filter, uint32_t flags)
{
    return malloc(1);
}

BOOL UnregisterDeviceNotification(void *handle)
{
    free(handle);
    return 1;
}
