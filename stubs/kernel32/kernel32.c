/*
 * Replacement for the three kernel32.dll calls the folder scanner (Scanner/src/Program.cs)
 * makes: FindFirstFileExW, FindNextFileW and FindClose, over this machine's file system.
 * Mono loads it as libkernel32.so for DllImport("kernel32.dll").
 *
 * Paths arrive as UTF-16 Windows paths: the "\\?\" prefix is dropped, '\' becomes '/', and the
 * trailing "\*" pattern names every entry of the folder ("." and ".." included, as Windows lists
 * them). Each entry fills WIN32_FIND_DATA as Program.cs declares it: attributes (0x10 folder,
 * 0x2 hidden for dot-names, 0x400 reparse point for a symbolic link, 0x80 for a plain file),
 * FILETIME times, the 64-bit size split high/low, and the name in UTF-16.
 * A folder that cannot be opened gives INVALID_HANDLE_VALUE.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct {
    uint32_t attr, createdLow, createdHigh, accessedLow, accessedHigh, writtenLow, writtenHigh;
    uint32_t sizeHigh, sizeLow, reserved0, reserved1;
    uint16_t name[260];
    uint16_t alt[14];
} find_data;

typedef struct {
    DIR *dir;
    char *path;
} search;

#define INVALID ((void *)(intptr_t)-1)
/* 100 ns ticks between 1601-01-01 and 1970-01-01 */
#define EPOCH 116444736000000000LL

static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

static void utf8_to_utf16(const char *s, uint16_t *out, size_t max)
{
    const unsigned char *u = (const unsigned char *)s;
    size_t n = 0;
    while (*u && n + 2 < max) {
        uint32_t c = *u++;
        if (c >= 0xF0) { c = (c & 0x07) << 18; c |= (*u++ & 0x3F) << 12; c |= (*u++ & 0x3F) << 6; c |= *u++ & 0x3F; }
        else if (c >= 0xE0) { c = (c & 0x0F) << 12; c |= (*u++ & 0x3F) << 6; c |= *u++ & 0x3F; }
        else if (c >= 0xC0) { c = (c & 0x1F) << 6; c |= *u++ & 0x3F; }
        if (c >= 0x10000) { c -= 0x10000; out[n++] = 0xD800 | c >> 10; out[n++] = 0xDC00 | (c & 0x3FF); }
        else out[n++] = c;
    }
    out[n] = 0;
}

static void split(uint64_t v, uint32_t *high, uint32_t *low)
{
    *high = (uint32_t)(v >> 32);
    *low = (uint32_t)v;
}

static void fill(search *s, const char *name, find_data *fd)
{
    memset(fd, 0, sizeof *fd);
    size_t len = strlen(s->path) + strlen(name) + 2;
    char *full = malloc(len);
    strcpy(full, s->path);
    strcat(full, "/");
    strcat(full, name);
    struct stat st, target;
    if (lstat(full, &st) == 0) {
        if (S_ISLNK(st.st_mode)) {
            fd->attr |= 0x400;
            if (stat(full, &target) == 0 && S_ISDIR(target.st_mode)) fd->attr |= 0x10;
        } else if (S_ISDIR(st.st_mode)) {
            fd->attr |= 0x10;
        }
        if (!S_ISDIR(st.st_mode)) split((uint64_t)st.st_size, &fd->sizeHigh, &fd->sizeLow);
        split((uint64_t)(st.st_ctim.tv_sec * 10000000LL + st.st_ctim.tv_nsec / 100 + EPOCH), &fd->createdHigh, &fd->createdLow);
        split((uint64_t)(st.st_atim.tv_sec * 10000000LL + st.st_atim.tv_nsec / 100 + EPOCH), &fd->accessedHigh, &fd->accessedLow);
        split((uint64_t)(st.st_mtim.tv_sec * 10000000LL + st.st_mtim.tv_nsec / 100 + EPOCH), &fd->writtenHigh, &fd->writtenLow);
    }
    if (name[0] == '.' && strcmp(name, ".") != 0 && strcmp(name, "..") != 0) fd->attr |= 0x2;
    if (fd->attr == 0) fd->attr = 0x80;
    utf8_to_utf16(name, fd->name, 260);
    free(full);
}

static int next(search *s, find_data *fd)
{
    struct dirent *e = readdir(s->dir);
    if (!e) return 0;
    fill(s, e->d_name, fd);
    return 1;
}

void *FindFirstFileExW(const uint16_t *pattern, int32_t infoLevel, find_data *fd, int32_t searchOp, void *filter, int32_t flags)
{
    char *path = utf16_to_utf8(pattern), *p = path;
    if (strncmp(p, "\\\\?\\", 4) == 0) p += 4;
    for (char *c = p; *c; c++) if (*c == '\\') *c = '/';
    size_t n = strlen(p);
    if (n >= 2 && strcmp(p + n - 2, "/*") == 0) p[n - 2] = 0;
    else if (n == 1 && p[0] == '*') p[0] = 0;
    search *s = malloc(sizeof *s);
    s->path = strdup(*p ? p : "/");
    free(path);
    s->dir = opendir(s->path);
    if (!s->dir || !next(s, fd)) {
        if (s->dir) closedir(s->dir);
        free(s->path);
        free(s);
        return INVALID;
    }
    return s;
}

int32_t FindNextFileW(search *s, find_data *fd)
{
    return next(s, fd);
}

int32_t FindClose(search *s)
{
    if (s == INVALID || !s) return 0;
    closedir(s->dir);
    free(s->path);
    free(s);
    return 1;
}
