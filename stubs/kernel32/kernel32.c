/*
 * Stand-in for the two kernel32 calls that ProcessINIFile imports, built as libkernel32.so beside
 * the program so that Mono resolves [DllImport("kernel32")] outside Windows. It follows Windows'
 * rules for INI files: section and key names match without regard to case, a missing file,
 * section or key gives the default, a value is cut to size - 1 characters, and a write adds or
 * replaces the key (adding the section when missing). A backslash in the path separates folders.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++)
        if (*c == '\\') *c = '/';
    return p;
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

/* Reads the whole file into lines; returns the line count, or -1 when it can't be opened. */
static int read_lines(const char *path, char ***lines)
{
    char buf[4096];
    int count = 0;
    FILE *f = fopen(path, "r");
    *lines = NULL;
    if (!f) return -1;
    while (fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = '\0';
        *lines = realloc(*lines, sizeof(char *) * (count + 1));
        (*lines)[count++] = strdup(buf);
    }
    fclose(f);
    return count;
}

static void free_lines(char **lines, int count)
{
    while (count > 0) free(lines[--count]);
    free(lines);
}

/* Returns the section a header line names (in buf), or NULL for any other line. */
static char *section_of(const char *line, char *buf, size_t size)
{
    char *t, *end;
    snprintf(buf, size, "%s", line);
    t = trim(buf);
    if (*t != '[' || !(end = strchr(t, ']'))) return NULL;
    *end = '\0';
    return trim(t + 1);
}

/* Returns the value when the line holds the key (in buf), or NULL. */
static char *value_of(const char *line, const char *key, char *buf, size_t size)
{
    char *eq;
    snprintf(buf, size, "%s", line);
    if (!(eq = strchr(buf, '='))) return NULL;
    *eq = '\0';
    if (strcasecmp(trim(buf), key) != 0) return NULL;
    return trim(eq + 1);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    char **lines, buf[4096];
    char *file = unix_path(path), *name, *value = NULL;
    int count = read_lines(file, &lines), in_section = 0, i, n;
    const char *result = def ? def : "";

    for (i = 0; i < count && !value; i++) {
        if ((name = section_of(lines[i], buf, sizeof buf)) != NULL)
            in_section = strcasecmp(name, section) == 0;
        else if (in_section && (value = value_of(lines[i], key, buf, sizeof buf)) != NULL)
            result = value;
    }
    if (size <= 0) n = 0;
    else {
        n = (int)strlen(result);
        if (n > size - 1) n = size - 1;
        memcpy(ret, result, n);
        ret[n] = '\0';
    }
    if (count >= 0) free_lines(lines, count);
    free(file);
    return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val,
                               const char *path)
{
    char **lines, buf[4096];
    char *file = unix_path(path), *name;
    int count = read_lines(file, &lines), in_section = 0, section_end = -1, replaced = -1, i;
    FILE *f;

    if (count < 0) count = 0;
    for (i = 0; i < count && replaced < 0; i++) {
        if ((name = section_of(lines[i], buf, sizeof buf)) != NULL)
            in_section = strcasecmp(name, section) == 0;
        else if (in_section && value_of(lines[i], key, buf, sizeof buf))
            replaced = i;
        if (in_section && *trim(strcpy(buf, lines[i]))) section_end = i;
    }
    f = fopen(file, "w");
    free(file);
    if (!f) {
        free_lines(lines, count);
        return 0;
    }
    for (i = 0; i < count; i++) {
        if (i == replaced) fprintf(f, "%s=%s\n", key, val);
        else fprintf(f, "%s\n", lines[i]);
        if (i == section_end && replaced < 0) fprintf(f, "%s=%s\n", key, val);
    }
    if (section_end < 0) fprintf(f, "[%s]\n%s=%s\n", section, key, val);
    free_lines(lines, count);
    return fclose(f) == 0;
}
