/*
 * Stand-in for Windows' kernel32, which Linux lacks: only the three functions that
 * FileListDownloader.Library's Win32.cs imports, doing what Windows documents for the calls
 * that Tools makes. Mono maps "kernel32" and "kernel32.dll" here through
 * FileListDownloader.Library.dll.config, and passes strings as UTF-8 char*.
 * A backslash in a file name is a separator, as on Windows.
 */
#include <ctype.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

/* Copies src into buf cut to size - 1 characters; returns the length copied. */
static int copy_out(const char *src, char *buf, int size)
{
    int len;

    if (buf == NULL || size <= 0)
        return 0;
    len = (int)strlen(src);
    if (len > size - 1)
        len = size - 1;
    memcpy(buf, src, len);
    buf[len] = '\0';
    return len;
}

static char *unix_path(const char *path)
{
    char *p = strdup(path);
    char *c;

    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

/* Under Mono the running program is the first argument that ends in .exe. */
int GetModuleFileName(int hModule, char *buf, int size)
{
    char args[8192], path[PATH_MAX], full[PATH_MAX];
    size_t n = 0, i, len;
    FILE *f = fopen("/proc/self/cmdline", "rb");

    path[0] = '\0';
    if (f != NULL) {
        n = fread(args, 1, sizeof(args) - 1, f);
        fclose(f);
    }
    args[n] = '\0';
    for (i = 0; i < n; i += len + 1) {
        len = strlen(args + i);
        if (len >= 4 && strcasecmp(args + i + len - 4, ".exe") == 0) {
            snprintf(path, sizeof(path), "%s", args + i);
            break;
        }
    }
    if (path[0] == '\0') {
        ssize_t r = readlink("/proc/self/exe", path, sizeof(path) - 1);
        path[r > 0 ? r : 0] = '\0';
    }
    if (realpath(path, full) == NULL)
        snprintf(full, sizeof(full), "%s", path);
    return copy_out(full, buf, size);
}

/* The file's lines, each without its line end; NULL when the file can't be read. */
static char **read_lines(const char *file, int *count)
{
    char *name = unix_path(file);
    FILE *f = fopen(name, "r");
    char line[4096];
    char **lines = NULL;

    free(name);
    *count = 0;
    if (f == NULL)
        return NULL;
    while (fgets(line, sizeof(line), f) != NULL) {
        line[strcspn(line, "\r\n")] = '\0';
        lines = realloc(lines, (*count + 1) * sizeof(char *));
        lines[(*count)++] = strdup(line);
    }
    fclose(f);
    return lines;
}

static void free_lines(char **lines, int count)
{
    int i;

    for (i = 0; i < count; i++)
        free(lines[i]);
    free(lines);
}

/* Trims s in place and returns its first non-blank character. */
static char *trim(char *s)
{
    char *end;

    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* Gives the section's name when line heads a section, else NULL; buf holds the copy. */
static char *section_name(const char *line, char *buf, size_t size)
{
    char *s, *close;

    snprintf(buf, size, "%s", line);
    s = trim(buf);
    if (*s != '[' || (close = strchr(s, ']')) == NULL)
        return NULL;
    *close = '\0';
    return trim(s + 1);
}

/* Gives the key of a "key=value" line, and its value in *value; NULL for other lines. */
static char *key_name(const char *line, char *buf, size_t size, char **value)
{
    char *eq;

    snprintf(buf, size, "%s", line);
    if ((eq = strchr(buf, '=')) == NULL)
        return NULL;
    *eq = '\0';
    *value = trim(eq + 1);
    return trim(buf);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
    char *buf, int size, const char *file)
{
    char head[4096], entry[4096];
    char *name, *value;
    const char *found = def != NULL ? def : "";
    int count, i, inside = 0, len;
    char **lines = read_lines(file, &count);

    for (i = 0; i < count; i++) {
        if ((name = section_name(lines[i], head, sizeof(head))) != NULL)
            inside = strcasecmp(name, section) == 0;
        else if (inside && (name = key_name(lines[i], entry, sizeof(entry), &value)) != NULL
                 && strcasecmp(name, key) == 0) {
            found = value;
            break;
        }
    }
    len = copy_out(found, buf, size);
    free_lines(lines, count);
    return len;
}

/*
 * Sets key in section, adding the file, the section or the key as needed. A NULL value
 * deletes the key and a NULL key deletes the whole section. Returns nonzero on success.
 */
long WritePrivateProfileString(const char *section, const char *key, const char *value,
    const char *file)
{
    char head[4096], entry[4096];
    char *name, *old, *path;
    int count, i, inside = 0, seen = 0, done = 0;
    char **lines = read_lines(file, &count);
    FILE *f;

    if (lines == NULL && (key == NULL || value == NULL))
        return 1;
    path = unix_path(file);
    f = fopen(path, "w");
    free(path);
    if (f == NULL) {
        free_lines(lines, count);
        return 0;
    }
    for (i = 0; i < count; i++) {
        if ((name = section_name(lines[i], head, sizeof(head))) != NULL) {
            if (inside && !done && key != NULL && value != NULL) {
                fprintf(f, "%s=%s\n", key, value);
                done = 1;
            }
            inside = strcasecmp(name, section) == 0;
            seen |= inside;
        } else if (inside && key != NULL && !done
                   && (name = key_name(lines[i], entry, sizeof(entry), &old)) != NULL
                   && strcasecmp(name, key) == 0) {
            if (value != NULL)
                fprintf(f, "%s=%s\n", key, value);
            done = 1;
            continue;
        }
        if (!(inside && key == NULL))
            fprintf(f, "%s\n", lines[i]);
    }
    if (!done && key != NULL && value != NULL) {
        if (!seen)
            fprintf(f, "[%s]\n", section);
        fprintf(f, "%s=%s\n", key, value);
    }
    fclose(f);
    free_lines(lines, count);
    return 1;
}
