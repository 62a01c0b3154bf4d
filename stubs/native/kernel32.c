/* Stand-in for the few kernel32.dll calls the parts make (Windows API, not available under Mono).
 * GetPrivateProfileString / GetPrivateProfileInt / WritePrivateProfileString read and write real INI
 * files (sections and keys matched without case, the file created when absent, '\' taken as a path
 * separator). The callers declare CharSet.Auto, which Mono passes as 8-bit strings to these names.
 * SetLocalTime does not touch this machine's clock: it appends the SYSTEMTIME it was given, as
 * "yyyy-mm-dd hh:mm:ss", to SetLocalTime.txt in the current folder and returns TRUE.
 * Mono maps kernel32.dll to itself, so each program's .exe.config maps it to this libkernel32.so. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { short wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;

static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++) if (*c == '\\') *c = '/';
    return p;
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* Reads the whole file as lines; returns the count, or 0 when the file is absent. */
static int read_lines(const char *file, char ***lines)
{
    char *path = unix_path(file), buf[4096];
    FILE *f = fopen(path, "r");
    int n = 0;
    free(path);
    *lines = NULL;
    if (!f) return 0;
    while (fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = 0;
        *lines = realloc(*lines, (n + 1) * sizeof(char *));
        (*lines)[n++] = strdup(buf);
    }
    fclose(f);
    return n;
}

/* Finds the line of key= inside [section] (-1 if none). *end is set to the line after the
 * section's last non-blank line, or -1 when the section is absent. */
static int find(char **lines, int n, const char *section, const char *key, int *end)
{
    int i, in = 0;
    *end = -1;
    for (i = 0; i < n; i++) {
        char tmp[4096], *t, *eq;
        snprintf(tmp, sizeof tmp, "%s", lines[i]);
        t = trim(tmp);
        if (*t == '[') {
            char *close = strchr(t, ']');
            if (in) break;
            if (close) { *close = 0; in = strcasecmp(trim(t + 1), section) == 0; }
            if (in) *end = i + 1;
            continue;
        }
        if (!in || !*t || *t == ';') continue;
        *end = i + 1;
        eq = strchr(t, '=');
        if (eq) { *eq = 0; if (strcasecmp(trim(t), key) == 0) return i; }
    }
    return -1;
}

static void free_lines(char **lines, int n)
{
    while (n > 0) free(lines[--n]);
    free(lines);
}

/* Returns the value of key in section (or def) in a new string. */
static char *get_value(const char *section, const char *key, const char *def, const char *file)
{
    char **lines, *val;
    int end, n = read_lines(file, &lines), i = find(lines, n, section, key, &end);
    if (i >= 0) val = strdup(trim(strchr(lines[i], '=') + 1));
    else { val = strdup(def ? def : ""); trim(val); }
    free_lines(lines, n);
    return val;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *retVal, unsigned int size, const char *file)
{
    char *val = get_value(section, key, def, file);
    unsigned int len = strlen(val);
    if (size == 0) { free(val); return 0; }
    if (len > size - 1) len = size - 1;
    memcpy(retVal, val, len);
    retVal[len] = 0;
    free(val);
    return len;
}

unsigned int GetPrivateProfileInt(const char *section, const char *key, int def, const char *file)
{
    char *val = get_value(section, key, NULL, file);
    int ret = *val ? atoi(val) : def;
    free(val);
    return ret;
}

int WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
    char **lines, *path, line[4096];
    int end, j, n = read_lines(file, &lines), i = find(lines, n, section, key, &end);
    FILE *f;
    snprintf(line, sizeof line, "%s=%s", key, val);
    if (i >= 0) { free(lines[i]); lines[i] = strdup(line); }
    path = unix_path(file);
    f = fopen(path, "w");
    free(path);
    if (!f) { free_lines(lines, n); return 0; }
    for (j = 0; j < n; j++) {
        if (i < 0 && j == end) fprintf(f, "%s\r\n", line);
        fprintf(f, "%s\r\n", lines[j]);
    }
    if (i < 0 && end < 0) fprintf(f, "[%s]\r\n%s\r\n", section, line);
    else if (i < 0 && end == n) fprintf(f, "%s\r\n", line);
    fclose(f);
    free_lines(lines, n);
    return 1;
}

int SetLocalTime(const SYSTEMTIME *st)
{
    FILE *f = fopen("SetLocalTime.txt", "a");
    if (!f) return 0;
    fprintf(f, "%04d-%02d-%02d %02d:%02d:%02d\n", st->wYear, st->wMonth, st->wDay,
            st->wHour, st->wMinute, st->wSecond);
    fclose(f);
    return 1;
}
