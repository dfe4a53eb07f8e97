/* Stand-in for the device's coredll.dll: its notification database, held in memory for the
 * process, with only the functions that the code calls. Mono finds "coredll.dll" as libcoredll.so.
 * A notification read back is laid out as on the device: 68 bytes of fixed header, then the
 * application path and the arguments, each as NUL-terminated UTF-16. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint16_t fields[8]; } SYSTEMTIME;

typedef struct {
    uint32_t Size, Type, Event;
    const uint16_t *pAppName, *pArgs;
    SYSTEMTIME StartTime, EndTime;
} CE_NOTIFICATION_TRIGGER;

typedef struct {
    intptr_t handle;
    uint16_t *app, *args;
} notification;

enum { HEADER = 68 };

static notification *held;
static int count;
static intptr_t lastHandle;
static intptr_t cursor;

static size_t length(const uint16_t *s) {
    size_t n = 0;
    while (s && s[n]) n++;
    return n;
}

static uint16_t *copy(const uint16_t *s) {
    size_t bytes = (length(s) + 1) * sizeof(uint16_t);
    uint16_t *c = calloc(1, bytes);
    if (s) memcpy(c, s, bytes);
    return c;
}

static int find(intptr_t handle) {
    for (int i = 0; i < count; i++)
        if (held[i].handle == handle) return i;
    return -1;
}

/* Scheduler passes no handle, so each call adds a new notification. */
intptr_t CeSetUserNotificationEx(intptr_t handle, const CE_NOTIFICATION_TRIGGER *trigger, const void *userNotification) {
    held = realloc(held, (count + 1) * sizeof(notification));
    held[count].handle = ++lastHandle;
    held[count].app = copy(trigger->pAppName);
    held[count].args = copy(trigger->pArgs);
    return held[count++].handle;
}

int CeGetUserNotificationHandles(intptr_t *handles, uint32_t capacity, uint32_t *needed) {
    *needed = count;
    if (!handles || capacity < (uint32_t)count) return 0;
    for (int i = 0; i < count; i++) handles[i] = held[i].handle;
    return 1;
}

int CeGetUserNotification(intptr_t handle, uint32_t size, uint32_t *needed, uint8_t *buffer) {
    int i = find(handle);
    if (i < 0) return 0;
    size_t app = (length(held[i].app) + 1) * sizeof(uint16_t);
    size_t args = (length(held[i].args) + 1) * sizeof(uint16_t);
    *needed = HEADER + app + args;
    if (!buffer || size < *needed) return 0;
    memset(buffer, 0, HEADER);
    memcpy(buffer, &held[i].handle, sizeof(uint32_t));
    memcpy(buffer + HEADER, held[i].app, app);
    memcpy(buffer + HEADER + app, held[i].args, args);
    return 1;
}

int CeClearUserNotification(intptr_t handle) {
    int i = find(handle);
    if (i < 0) return 0;
    free(held[i].app);
    free(held[i].args);
    held[i] = held[--count];
    return 1;
}

intptr_t SetCursor(intptr_t newCursor) {
    intptr_t previous = cursor;
    cursor = newCursor;
    return previous;
}
