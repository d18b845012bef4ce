/*
 * Stand-in for shell32.dll under Mono: SHQueryRecycleBin and SHEmptyRecycleBin, as CleanerObject
 * calls them. The recycle bin is the user's freedesktop trash, $XDG_DATA_HOME/Trash or else
 * ~/.local/share/Trash; the root path is not used, as the callers pass none.
 */
#define _XOPEN_SOURCE 700
#include <dirent.h>
#include <ftw.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Packed to 1 in a 32-bit process, as shellapi.h has it there, and naturally aligned (24 bytes)
 * in a 64-bit one. */
#if UINTPTR_MAX == 0xffffffffu
#pragma pack(push, 1)
#endif
typedef struct {
    int32_t cbSize;
    uint64_t i64Size;
    uint64_t i64NumItems;
} SHQUERYRBINFO;
#if UINTPTR_MAX == 0xffffffffu
#pragma pack(pop)
#endif

#define E_INVALIDARG ((int)0x80070057)

static uint64_t trash_bytes;

static void trash_folder(char *path, const char *sub)
{
    const char *data = getenv("XDG_DATA_HOME");
    if (data && *data)
        snprintf(path, PATH_MAX, "%s/Trash/%s", data, sub);
    else
        snprintf(path, PATH_MAX, "%s/.local/share/Trash/%s", getenv("HOME"), sub);
}

static int add_size(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    if (type == FTW_F || type == FTW_SL)
        trash_bytes += st->st_size;
    return 0;
}

static int remove_entry(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    if (ftw->level > 0)
        remove(path);
    return 0;
}

int SHQueryRecycleBin(const void *rootPath, SHQUERYRBINFO *info)
{
    char files[PATH_MAX];
    DIR *dir;
    struct dirent *entry;

    if (info->cbSize != sizeof(SHQUERYRBINFO))
        return E_INVALIDARG;
    trash_folder(files, "files");
    trash_bytes = 0;
    info->i64NumItems = 0;
    nftw(files, add_size, 16, FTW_PHYS);
    dir = opendir(files);
    if (dir) {
        while ((entry = readdir(dir)) != NULL)
            if (strcmp(entry->d_name, ".") && strcmp(entry->d_name, ".."))
                info->i64NumItems++;
        closedir(dir);
    }
    info->i64Size = trash_bytes;
    return 0;
}

unsigned int SHEmptyRecycleBin(void *hwnd, const void *rootPath, unsigned int flags)
{
    char folder[PATH_MAX];

    trash_folder(folder, "files");
    nftw(folder, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
    trash_folder(folder, "info");
    nftw(folder, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
    return 0;
}
