/*
 * Stand-in for the one function of Windows' kernel32.dll that VisualizzaDoc calls,
 * GetPrivateProfileStringA, for Linux: built into libkernel32.so beside VisualizzaDoc.exe,
 * where Mono finds it for DllImport("kernel32").
 * It reads the INI file, finds [section] and key=value (names without regard to case) and
 * copies the value, or the default when absent, into the buffer within its size.
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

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

int GetPrivateProfileStringA(const char *section, const char *key, const char *def,
                             char *buffer, int size, const char *fileName)
{
    char path[4096], line[4096], *name, *eq, *end;
    const char *value = def ? def : "";
    int inSection = 0, len;
    FILE *f;

    /* A Windows path: backslashes are separators. */
    snprintf(path, sizeof path, "%s", fileName);
    for (name = path; *name; name++)
        if (*name == '\\')
            *name = '/';

    f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        name = trim(line);
        if (*name == '[') {
            end = strchr(name, ']');
            if (end)
                *end = '\0';
            inSection = strcasecmp(trim(name + 1), section) == 0;
        } else if (inSection && (eq = strchr(name, '=')) != NULL) {
            *eq = '\0';
            if (strcasecmp(trim(name), key) == 0) {
                value = trim(eq + 1);
                break;
            }
        }
    }

    len = 0;
    if (size > 0) {
        len = (int)strlen(value);
        if (len > size - 1)
            len = size - 1;
        memmove(buffer, value, len);
        buffer[len] = '\0';
    }
    if (f)
        fclose(f);
    return len;
}
