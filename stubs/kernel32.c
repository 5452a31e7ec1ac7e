/*
 * Stand-in for Windows' kernel32.dll: the functions that csvss calls, doing their work on this
 * machine's file system. Built by src/csvss.csproj into libkernel32.so beside csvss.exe, which
 * App.config maps kernel32.dll to.
 *
 * Paths arrive as UTF-16 Windows paths: '\' and '/' are both separators, a leading \\?\ is
 * dropped, and a drive letter X: stands for '/', as does the shadow-copy device
 * \\?\GLOBALROOT\Device\HarddiskVolumeShadowCopy<n> of the VSS stand-in. A failure leaves the
 * Windows error code in errno, where Mono's SetLastError reads it.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <fnmatch.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef int BOOL;
typedef uint16_t WCHAR;
typedef struct { uint32_t low, high; } FILETIME;
typedef struct { uint16_t year, month, dayOfWeek, day, hour, minute, second, milliseconds; } SYSTEMTIME;
typedef struct {
    uint32_t attributes;
    FILETIME creationTime, lastAccessTime, lastWriteTime;
    uint32_t sizeHigh, sizeLow, reserved0, reserved1;
    WCHAR fileName[260];
    WCHAR alternateFileName[14];
} WIN32_FIND_DATAW;

/* An open search: the folder, the pattern of names, and how many of "." and ".." were given. */
typedef struct { DIR *dir; char *folder; char *spec; int dots; } FIND;

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define SECONDS_1601_TO_1970 11644473600LL
#define SHADOW_COPY "GLOBALROOT/Device/HarddiskVolumeShadowCopy"

enum { ERROR_FILE_NOT_FOUND = 2, ERROR_PATH_NOT_FOUND = 3, ERROR_ACCESS_DENIED = 5, ERROR_INVALID_HANDLE = 6,
       ERROR_NO_MORE_FILES = 18, ERROR_GEN_FAILURE = 31, ERROR_ALREADY_EXISTS = 183 };

/* The UTF-8 file system path for a UTF-16 Windows path. */
static char *unix_path(const WCHAR *w)
{
    size_t n = 0, skip = 0;
    while (w[n]) n++;
    char *s = malloc(n * 3 + 2), *p = s + 1;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c == '\\') c = '/';
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    char *rest = s + 1;
    if (strncmp(rest, "//?/", 4) == 0) rest += 4;
    if (strncmp(rest, SHADOW_COPY, strlen(SHADOW_COPY)) == 0) {
        rest += strlen(SHADOW_COPY);
        while (isdigit((unsigned char)*rest)) rest++;
        skip = 1;
    } else if (isalpha((unsigned char)rest[0]) && rest[1] == ':') {
        rest += 2;
        skip = 1;
    }
    /* A volume's root, or a path below it, starts from '/'. */
    if (skip && *rest != '/') *--rest = '/';
    memmove(s, rest, strlen(rest) + 1);
    return s;
}

/* The Windows error code for an errno that a call on path left. */
static int windows_error(int error, const char *path)
{
    struct stat st;
    char *parent, *slash;
    int found;
    switch (error) {
    case ENOENT:
        /* Windows tells a missing file in an existing folder from a missing folder. */
        parent = strdup(path);
        slash = strrchr(parent, '/');
        if (slash) *(slash == parent ? slash + 1 : slash) = 0;
        found = !slash || (stat(parent, &st) == 0 && S_ISDIR(st.st_mode));
        free(parent);
        return found ? ERROR_FILE_NOT_FOUND : ERROR_PATH_NOT_FOUND;
    case ENOTDIR: return ERROR_PATH_NOT_FOUND;
    case EACCES: case EPERM: case EROFS: case EISDIR: return ERROR_ACCESS_DENIED;
    case EEXIST: return ERROR_ALREADY_EXISTS;
    case EBADF: return ERROR_INVALID_HANDLE;
    default: return ERROR_GEN_FAILURE;
    }
}

/* Frees path and returns ok; on failure errno holds the Windows code for error. */
static BOOL finish(BOOL ok, int error, char *path)
{
    int code = ok ? 0 : windows_error(error, path);
    free(path);
    if (!ok) errno = code;
    return ok;
}

static FILETIME file_time(struct timespec t)
{
    uint64_t ticks = (uint64_t)(t.tv_sec + SECONDS_1601_TO_1970) * 10000000 + t.tv_nsec / 100;
    FILETIME ft = { (uint32_t)ticks, (uint32_t)(ticks >> 32) };
    return ft;
}

BOOL AllocConsole(void) { return 1; }

BOOL FreeConsole(void) { return 1; }

/* The next entry of the search whose name matches its pattern, "." and ".." first as on Windows. */
static BOOL find_next(FIND *find, WIN32_FIND_DATAW *data)
{
    for (;;) {
        const char *name;
        struct dirent *entry;
        struct stat st;
        if (find->dots < 2) {
            name = find->dots++ ? ".." : ".";
        } else if ((entry = readdir(find->dir)) == NULL) {
            errno = ERROR_NO_MORE_FILES;
            return 0;
        } else {
            name = entry->d_name;
            if (strcmp(name, ".") == 0 || strcmp(name, "..") == 0) continue;
        }
        if (fnmatch(find->spec, name, FNM_CASEFOLD | FNM_NOESCAPE) != 0) continue;
        char *path = malloc(strlen(find->folder) + strlen(name) + 2);
        strcat(strcat(strcpy(path, find->folder), "/"), name);
        int found = stat(path, &st) == 0 || lstat(path, &st) == 0;
        free(path);
        if (!found) continue;

        memset(data, 0, sizeof *data);
        data->attributes = S_ISDIR(st.st_mode) ? 0x10 : 0x80;
        data->creationTime = file_time(st.st_ctim);
        data->lastAccessTime = file_time(st.st_atim);
        data->lastWriteTime = file_time(st.st_mtim);
        data->sizeHigh = (uint32_t)((uint64_t)st.st_size >> 32);
        data->sizeLow = (uint32_t)st.st_size;
        /* UTF-8 to UTF-16, at most 259 units and the terminating zero. */
        const unsigned char *u = (const unsigned char *)name;
        for (int i = 0; *u && i < 258; ) {
            uint32_t c = *u++;
            int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
            if (more) c &= 0x3F >> more;
            while (more-- && (*u & 0xC0) == 0x80) c = c << 6 | (*u++ & 0x3F);
            if (c >= 0x10000) {
                data->fileName[i++] = 0xD800 + ((c - 0x10000) >> 10);
                data->fileName[i++] = 0xDC00 + ((c - 0x10000) & 0x3FF);
            } else {
                data->fileName[i++] = c;
            }
        }
        return 1;
    }
}

BOOL FindClose(intptr_t handle)
{
    FIND *find = (FIND *)handle;
    closedir(find->dir);
    free(find->folder);
    free(find->spec);
    free(find);
    return 1;
}

intptr_t FindFirstFileW(const WCHAR *fileName, WIN32_FIND_DATAW *data)
{
    FIND *find = calloc(1, sizeof *find);
    char *path = unix_path(fileName), *slash = strrchr(path, '/');
    find->spec = strdup(slash ? slash + 1 : path);
    if (strcmp(find->spec, "*.*") == 0) find->spec[1] = 0;
    if (slash) *(slash == path ? slash + 1 : slash) = 0;
    find->folder = strdup(slash ? path : ".");
    find->dir = opendir(find->folder);
    int error = errno;
    if (find->dir == NULL) {
        int code = error == ENOENT ? ERROR_PATH_NOT_FOUND : windows_error(error, find->folder);
        free(find->folder);
        free(find->spec);
        free(find);
        free(path);
        errno = code;
        return INVALID_HANDLE_VALUE;
    }
    free(path);
    if (!find_next(find, data)) {
        FindClose((intptr_t)find);
        errno = ERROR_FILE_NOT_FOUND;
        return INVALID_HANDLE_VALUE;
    }
    return (intptr_t)find;
}

BOOL FindNextFileW(intptr_t handle, WIN32_FIND_DATAW *data)
{
    return find_next((FIND *)handle, data);
}

BOOL CreateDirectoryW(const WCHAR *pathName, void *securityAttributes)
{
    char *path = unix_path(pathName);
    BOOL ok = mkdir(path, 0777) == 0;
    return finish(ok, errno, path);
}

/* Opens an existing file or folder for reading, whatever access and flags are asked for. */
intptr_t CreateFileW(const WCHAR *fileName, uint32_t access, uint32_t share, void *securityAttributes,
                     uint32_t disposition, uint32_t flags, intptr_t templateFile)
{
    char *path = unix_path(fileName);
    int fd = open(path, O_RDONLY | O_CLOEXEC);
    finish(fd >= 0, errno, path);
    return fd >= 0 ? fd : INVALID_HANDLE_VALUE;
}

BOOL CloseHandle(intptr_t handle)
{
    if (close((int)handle) == 0) return 1;
    errno = ERROR_INVALID_HANDLE;
    return 0;
}

BOOL DeleteFileW(const WCHAR *fileName)
{
    char *path = unix_path(fileName);
    BOOL ok = unlink(path) == 0;
    return finish(ok, errno, path);
}

/* Copies the content and keeps the source's last-write time, as Windows does. */
BOOL CopyFileW(const WCHAR *existingFileName, const WCHAR *newFileName, BOOL failIfExists)
{
    char *from = unix_path(existingFileName), *to = unix_path(newFileName), buffer[65536];
    char *failed = from;
    int in = open(from, O_RDONLY | O_CLOEXEC), out = -1, ok = 0;
    struct stat st;
    ssize_t n = -1;
    if (in >= 0 && fstat(in, &st) == 0) {
        failed = to;
        out = open(to, O_WRONLY | O_CREAT | O_TRUNC | O_CLOEXEC | (failIfExists ? O_EXCL : 0), st.st_mode & 0777);
        if (out >= 0) {
            failed = from;
            while ((n = read(in, buffer, sizeof buffer)) > 0 && write(out, buffer, n) == n)
                ;
            struct timespec times[2] = { st.st_atim, st.st_mtim };
            ok = n == 0 && futimens(out, times) == 0;
        }
    }
    int code = ok ? 0 : windows_error(errno, failed);
    if (in >= 0) close(in);
    if (out >= 0) close(out);
    free(from);
    free(to);
    errno = code;
    return ok;
}

BOOL GetFileTime(intptr_t handle, FILETIME *creationTime, FILETIME *lastAccessTime, FILETIME *lastWriteTime)
{
    struct stat st;
    if (fstat((int)handle, &st) != 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    if (creationTime) *creationTime = file_time(st.st_ctim);
    if (lastAccessTime) *lastAccessTime = file_time(st.st_atim);
    if (lastWriteTime) *lastWriteTime = file_time(st.st_mtim);
    return 1;
}

BOOL GetFileSizeEx(intptr_t handle, int64_t *fileSize)
{
    struct stat st;
    if (fstat((int)handle, &st) != 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    *fileSize = st.st_size;
    return 1;
}

/* Both conversions are in UTC. */
BOOL FileTimeToSystemTime(const FILETIME *fileTime, SYSTEMTIME *systemTime)
{
    uint64_t ticks = (uint64_t)fileTime->high << 32 | fileTime->low;
    time_t seconds = (time_t)(ticks / 10000000) - SECONDS_1601_TO_1970;
    struct tm tm;
    gmtime_r(&seconds, &tm);
    SYSTEMTIME st = { tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_wday, tm.tm_mday, tm.tm_hour, tm.tm_min,
                      tm.tm_sec, ticks % 10000000 / 10000 };
    *systemTime = st;
    return 1;
}

BOOL SystemTimeToFileTime(const SYSTEMTIME *systemTime, FILETIME *fileTime)
{
    struct tm tm = { 0 };
    tm.tm_year = systemTime->year - 1900;
    tm.tm_mon = systemTime->month - 1;
    tm.tm_mday = systemTime->day;
    tm.tm_hour = systemTime->hour;
    tm.tm_min = systemTime->minute;
    tm.tm_sec = systemTime->second;
    struct timespec t = { timegm(&tm), systemTime->milliseconds * 1000000L };
    *fileTime = file_time(t);
    return 1;
}
