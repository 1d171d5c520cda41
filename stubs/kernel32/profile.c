/*
 * Stand-in for the two profile functions of Windows' kernel32 that the panel runtime calls,
 * GetPrivateProfileString and GetPrivateProfileInt, for machines without Windows. It reads
 * INI files with Windows' meaning: sections and keys are case-insensitive, and the default
 * is given where the file, the section or the key is missing. Mono maps kernel32.dll to this
 * library through Vector.CANalyzer.Panels.Runtime.dll.config; kernel32.targets builds it.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *text)
{
    char *end;
    while (isspace((unsigned char)*text))
        text++;
    end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return text;
}

/* Copies the value of the key in the section into value; 1 when it was found. */
static int find_value(const char *section, const char *key, const char *file_name, char *value, size_t size)
{
    char line[1024];
    int in_section = 0;
    int found = 0;
    FILE *file = fopen(file_name, "r");
    if (file == NULL)
        return 0;
    while (!found && fgets(line, sizeof line, file) != NULL)
    {
        char *text = trim(line);
        char *separator = strchr(text, '=');
        if (*text == '[' && strchr(text, ']') != NULL)
        {
            *strchr(text, ']') = '\0';
            in_section = strcasecmp(trim(text + 1), section) == 0;
        }
        else if (in_section && separator != NULL)
        {
            *separator = '\0';
            if (strcasecmp(trim(text), key) == 0)
            {
                snprintf(value, size, "%s", trim(separator + 1));
                found = 1;
            }
        }
    }
    fclose(file);
    return found;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *default_value,
                                     char *returned, unsigned int size, const char *file_name)
{
    if (size == 0)
        return 0;
    if (!find_value(section, key, file_name, returned, size))
        snprintf(returned, size, "%s", default_value != NULL ? default_value : "");
    return (unsigned int)strlen(returned);
}

unsigned int GetPrivateProfileInt(const char *section, const char *key, int default_value, const char *file_name)
{
    char value[64];
    if (!find_value(section, key, file_name, value, sizeof value))
        return (unsigned int)default_value;
    return (unsigned int)strtol(value, NULL, 10);
}
