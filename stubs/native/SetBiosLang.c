/* Stand-in for the vendor SetBiosLang.dll (firmware variable access; no firmware here).
 * UefiGetVariable / UefiSetVariable (Cdecl, UTF-16 names) keep the variables in SetBiosLang.txt
 * in the current folder, one "Name=value" line each (e.g. PlatformLang=en-US). A run seeds that
 * file and reads it back. Get copies the value with its closing NUL and returns that byte count,
 * or 0 when the variable is absent or does not fit; Set stores the bytes up to the first NUL and
 * returns 1. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define STORE "SetBiosLang.txt"

static void to_ascii(const unsigned short *name, char *out, int size)
{
    int i;
    for (i = 0; name[i] && i < size - 1; i++) out[i] = (char)name[i];
    out[i] = 0;
}

/* Returns the line "name=..." of the store (without the line break), or NULL. */
static char *lookup(const char *name, char *line, int size)
{
    FILE *f = fopen(STORE, "r");
    size_t len = strlen(name);
    if (!f) return NULL;
    while (fgets(line, size, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (strncmp(line, name, len) == 0 && line[len] == '=') { fclose(f); return line + len + 1; }
    }
    fclose(f);
    return NULL;
}

unsigned int UefiGetVariable(const unsigned short *varName, unsigned char *buf, int len)
{
    char name[256], line[4096], *val;
    int n;
    to_ascii(varName, name, sizeof name);
    val = lookup(name, line, sizeof line);
    if (!val || (n = strlen(val) + 1) > len) return 0;
    memcpy(buf, val, n);
    return n;
}

int UefiSetVariable(const unsigned short *varName, const unsigned char *buf, int len)
{
    char name[256], line[4096], *rest = NULL;
    size_t size = 0;
    FILE *f;
    int n = 0;
    to_ascii(varName, name, sizeof name);
    /* Keep every other variable, then write this one. */
    if ((f = fopen(STORE, "r"))) {
        while (fgets(line, sizeof line, f)) {
            size_t l = strlen(name);
            if (strncmp(line, name, l) == 0 && line[l] == '=') continue;
            rest = realloc(rest, size + strlen(line) + 1);
            strcpy(rest + size, line);
            size += strlen(line);
        }
        fclose(f);
    }
    if (!(f = fopen(STORE, "w"))) { free(rest); return 0; }
    if (rest) fputs(rest, f);
    if (size && rest[size - 1] != '\n') fputc('\n', f);
    while (n < len && buf[n]) n++;
    fprintf(f, "%s=%.*s\n", name, n, (const char *)buf);
    fclose(f);
    free(rest);
    return 1;
}
