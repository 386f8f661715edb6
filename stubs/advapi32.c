/*
 * advapi32.c: a stand-in for the Windows registry functions of advapi32.dll.
 *
 * Linux has no advapi32.dll, so MobiReg's RegistryItem and RegistryCreator, which call these
 * functions through DllImport, get this small replacement, built as libadvapi32.so beside the
 * program. It does the real work on files, in the place where Mono's own
 * Microsoft.Win32.Registry keeps its keys (RegistryItem.Delete deletes keys through that class):
 *   HKEY_CURRENT_USER   $HOME/.mono/registry/CurrentUser
 *   HKEY_LOCAL_MACHINE  $MONO_REGISTRY_PATH/LocalMachine (/etc/mono/registry when unset)
 *   HKEY_CLASSES_ROOT   $MONO_REGISTRY_PATH/ClassesRoot
 *   HKEY_USERS          $MONO_REGISTRY_PATH/Users
 * A key is a folder, its name lower-cased (A to Z only) as Mono looks it up. Its values are kept
 * in the file "advapi32.values" inside it (values.xml beside it is Mono's own), in the order they
 * were first set. Only the functions and parameters that MobiReg declares are here.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_BAD_PATHNAME 161
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259

#define VALUES_FILE "advapi32.values"

typedef uint16_t WCHAR;
typedef uintptr_t HKEY;

/* One stored value: a 12-byte head (type, name length in UTF-16 units, data size), then the name
 * and the data. */
struct value {
    uint32_t type, name_units, size;
    const unsigned char *name, *data;
    size_t length;
};

static char **handles; /* the folder of each open key: handle n is handles[n - 1] */
static size_t handle_count;

static size_t units(const WCHAR *text) {
    size_t n = 0;
    while (text != NULL && text[n] != 0) {
        n++;
    }
    return n;
}

static char *convert(const char *to, const char *from, const char *text, size_t size, size_t room) {
    char *result = calloc(room + 1, 1), *out = result;
    iconv_t cd = iconv_open(to, from);
    iconv(cd, (char **)&text, &size, &out, &room);
    iconv_close(cd);
    return result;
}

static void make_folders(char *path) {
    for (char *slash = strchr(path + 1, '/'); slash != NULL; slash = strchr(slash + 1, '/')) {
        *slash = 0;
        mkdir(path, 0755);
        *slash = '/';
    }
    mkdir(path, 0755);
}

/* The folder of a predefined hive (made when first used) or of an open key; NULL for a bad handle. */
static char *key_folder(HKEY key) {
    static const char *hives[] = { "ClassesRoot", "CurrentUser", "LocalMachine", "Users" };
    uint32_t low = (uint32_t)key;
    uint64_t high = (uint64_t)key >> 32;
    char *path = NULL;

    if (low >= 0x80000000u && low <= 0x80000003u && (high == 0 || high == 0xFFFFFFFFu)) {
        const char *store = getenv("MONO_REGISTRY_PATH");
        if (low == 0x80000001u) {
            asprintf(&path, "%s/.mono/registry/%s", getenv("HOME") ? getenv("HOME") : "", hives[1]);
        } else {
            asprintf(&path, "%s/%s", store ? store : "/etc/mono/registry", hives[low - 0x80000000u]);
        }
        make_folders(path);
    } else if (key >= 1 && key <= handle_count && handles[key - 1] != NULL) {
        path = strdup(handles[key - 1]);
    }
    return path;
}

/* The folder of a subkey path ('\' between names) under a key; NULL or "" is the key itself. */
static char *subkey_folder(HKEY key, const WCHAR *subkey) {
    char *path = key_folder(key);
    size_t n = units(subkey);
    if (path == NULL || n == 0) {
        return path;
    }
    WCHAR *lower = malloc(n * sizeof(WCHAR));
    for (size_t i = 0; i < n; i++) {
        lower[i] = (subkey[i] >= 'A' && subkey[i] <= 'Z') ? subkey[i] + ('a' - 'A') : subkey[i];
    }
    char *names = convert("UTF-8", "UTF-16LE", (const char *)lower, n * sizeof(WCHAR), n * 3);
    free(lower);
    for (char *name = strtok(names, "\\"); name != NULL; name = strtok(NULL, "\\")) {
        char *joined;
        asprintf(&joined, "%s/%s", path, name);
        free(path);
        path = joined;
    }
    free(names);
    return path;
}

static HKEY new_handle(char *folder) {
    size_t i = 0;
    while (i < handle_count && handles[i] != NULL) {
        i++;
    }
    if (i == handle_count) {
        handles = realloc(handles, ++handle_count * sizeof(char *));
    }
    handles[i] = folder;
    return i + 1;
}

/* Opens a subkey, making its folders first when asked to create it. As in Windows, a subkey may
 * not begin with a backslash. */
static uint32_t open_key(HKEY key, const WCHAR *subkey, int create, HKEY *result) {
    struct stat st;
    *result = 0;
    if (subkey != NULL && subkey[0] == '\\') {
        return ERROR_BAD_PATHNAME;
    }
    char *folder = subkey_folder(key, subkey);
    if (folder == NULL) {
        return ERROR_INVALID_HANDLE;
    }
    if (create) {
        make_folders(folder);
    }
    if (stat(folder, &st) != 0 || !S_ISDIR(st.st_mode)) {
        free(folder);
        return create ? ERROR_ACCESS_DENIED : ERROR_FILE_NOT_FOUND;
    }
    *result = new_handle(folder);
    return ERROR_SUCCESS;
}

uint32_t RegOpenKeyExW(HKEY key, const WCHAR *subkey, void *options, int32_t access, HKEY *result) {
    return open_key(key, subkey, 0, result);
}

uint32_t RegCreateKeyExW(HKEY key, const WCHAR *subkey, void *reserved, void *keyClass, void *options,
                         void *access, void *security, HKEY *result, uint32_t *disposition) {
    return open_key(key, subkey, 1, result);
}

uint32_t RegCloseKey(HKEY key) {
    if (key >= 1 && key <= handle_count && handles[key - 1] != NULL) {
        free(handles[key - 1]);
        handles[key - 1] = NULL;
        return ERROR_SUCCESS;
    }
    char *hive = key_folder(key);
    free(hive);
    return hive != NULL ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
}

static int by_name(const void *a, const void *b) {
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* Copies a name into a caller's buffer of *room characters, or asks for more room. */
static uint32_t give_name(const void *name, size_t count, WCHAR *buffer, uint32_t *room) {
    if (count + 1 > *room) {
        return ERROR_MORE_DATA;
    }
    memcpy(buffer, name, count * sizeof(WCHAR));
    buffer[count] = 0;
    *room = (uint32_t)count;
    return ERROR_SUCCESS;
}

uint32_t RegEnumKeyExW(HKEY key, uint32_t index, WCHAR *name, uint32_t *nameRoom, void *reserved,
                       void *keyClass, int32_t keyClassRoom, void *lastWriteTime) {
    char *folder = key_folder(key);
    if (folder == NULL) {
        return ERROR_INVALID_HANDLE;
    }
    char **names = NULL;
    size_t count = 0;
    DIR *dir = opendir(folder);
    for (struct dirent *entry; dir != NULL && (entry = readdir(dir)) != NULL;) {
        char *path;
        struct stat st;
        asprintf(&path, "%s/%s", folder, entry->d_name);
        if (strcmp(entry->d_name, ".") != 0 && strcmp(entry->d_name, "..") != 0 &&
            stat(path, &st) == 0 && S_ISDIR(st.st_mode)) {
            names = realloc(names, ++count * sizeof(char *));
            names[count - 1] = strdup(entry->d_name);
        }
        free(path);
    }
    if (dir != NULL) {
        closedir(dir);
    }
    qsort(names, count, sizeof(char *), by_name);

    uint32_t result = ERROR_NO_MORE_ITEMS;
    if (index < count) {
        size_t size = strlen(names[index]);
        WCHAR *wide = (WCHAR *)convert("UTF-16LE", "UTF-8", names[index], size, size * sizeof(WCHAR) + 1);
        result = give_name(wide, units(wide), name, nameRoom);
        free(wide);
    }
    for (size_t i = 0; i < count; i++) {
        free(names[i]);
    }
    free(names);
    free(folder);
    return result;
}

/* Reads all the values of a key; *size is 0 when it has none. */
static unsigned char *read_values(HKEY key, char **file, size_t *size) {
    char *folder = key_folder(key);
    unsigned char *buffer = NULL;
    *file = NULL;
    *size = 0;
    if (folder == NULL) {
        return NULL;
    }
    asprintf(file, "%s/" VALUES_FILE, folder);
    free(folder);
    FILE *f = fopen(*file, "rb");
    if (f != NULL) {
        fseek(f, 0, SEEK_END);
        *size = (size_t)ftell(f);
        buffer = malloc(*size + 1);
        fseek(f, 0, SEEK_SET);
        *size = fread(buffer, 1, *size, f);
        fclose(f);
    }
    return buffer;
}

static int next_value(const unsigned char *buffer, size_t size, size_t *pos, struct value *v) {
    if (*pos + 12 > size) {
        return 0;
    }
    memcpy(&v->type, buffer + *pos, 4);
    memcpy(&v->name_units, buffer + *pos + 4, 4);
    memcpy(&v->size, buffer + *pos + 8, 4);
    v->name = buffer + *pos + 12;
    v->data = v->name + v->name_units * sizeof(WCHAR);
    v->length = 12 + v->name_units * sizeof(WCHAR) + v->size;
    if (*pos + v->length > size) {
        return 0;
    }
    *pos += v->length;
    return 1;
}

/* Finds a value by name (NULL is the default value's empty name); its offset, or -1. */
static long find_value(const unsigned char *buffer, size_t size, const WCHAR *name, struct value *v) {
    size_t pos = 0, n = units(name);
    while (next_value(buffer, size, &pos, v)) {
        if (v->name_units == n && memcmp(v->name, name, n * sizeof(WCHAR)) == 0) {
            return (long)(pos - v->length);
        }
    }
    return -1;
}

/* Sets (with a head: type, name length, data size) or deletes (head NULL) a value, writing the
 * key's values file anew; a value set again keeps its place. */
static uint32_t change_value(HKEY key, const WCHAR *name, const uint32_t *head, const unsigned char *data) {
    char *file, *temporary;
    size_t size;
    unsigned char *buffer = read_values(key, &file, &size);
    if (file == NULL) {
        return ERROR_INVALID_HANDLE;
    }
    struct value old;
    long at = find_value(buffer, size, name, &old);
    size_t start = at >= 0 ? (size_t)at : size, end = at >= 0 ? start + old.length : size;
    uint32_t result = ERROR_FILE_NOT_FOUND;
    if (head != NULL || at >= 0) {
        asprintf(&temporary, "%s.new", file);
        FILE *f = fopen(temporary, "wb");
        result = ERROR_ACCESS_DENIED;
        if (f != NULL) {
            fwrite(buffer, 1, start, f);
            if (head != NULL) {
                fwrite(head, sizeof(uint32_t), 3, f);
                fwrite(name, sizeof(WCHAR), head[1], f);
                fwrite(data, 1, head[2], f);
            }
            fwrite(buffer + end, 1, size - end, f);
            if (fclose(f) == 0 && rename(temporary, file) == 0) {
                result = ERROR_SUCCESS;
            }
        }
        free(temporary);
    }
    free(buffer);
    free(file);
    return result;
}

uint32_t RegSetValueExW(HKEY key, const WCHAR *name, void *reserved, uint32_t type, const unsigned char *data,
                        uint32_t size) {
    uint32_t head[3] = { type, (uint32_t)units(name), size };
    return change_value(key, name, head, data);
}

uint32_t RegDeleteValueW(HKEY key, const WCHAR *name) {
    return change_value(key, name, NULL, NULL);
}

uint32_t RegQueryValueExW(HKEY key, const WCHAR *name, void *reserved, uint32_t *type, unsigned char *data,
                          uint32_t *size) {
    char *file;
    size_t file_size;
    unsigned char *buffer = read_values(key, &file, &file_size);
    if (file == NULL) {
        return ERROR_INVALID_HANDLE;
    }
    struct value v;
    uint32_t result = ERROR_FILE_NOT_FOUND;
    if (find_value(buffer, file_size, name, &v) >= 0) {
        result = ERROR_SUCCESS;
        if (type != NULL) {
            *type = v.type;
        }
        if (data != NULL && (size == NULL || *size < v.size)) {
            result = ERROR_MORE_DATA;
        } else if (data != NULL) {
            memcpy(data, v.data, v.size);
        }
        if (size != NULL) {
            *size = v.size;
        }
    }
    free(buffer);
    free(file);
    return result;
}

uint32_t RegEnumValueW(HKEY key, uint32_t index, WCHAR *name, uint32_t *nameRoom, void *reserved, uint32_t *type,
                       void *data, int32_t dataRoom) {
    char *file;
    size_t file_size, pos = 0;
    unsigned char *buffer = read_values(key, &file, &file_size);
    if (file == NULL) {
        return ERROR_INVALID_HANDLE;
    }
    struct value v;
    uint32_t i = 0, result = ERROR_NO_MORE_ITEMS;
    while (next_value(buffer, file_size, &pos, &v)) {
        if (i++ == index) {
            result = give_name(v.name, v.name_units, name, nameRoom);
            if (type != NULL) {
                *type = v.type;
            }
            break;
        }
    }
    free(buffer);
    free(file);
    return result;
}
