/*
 * Stand-in for the few Windows API functions (kernel32, mpr) that the product's code calls on
 * its job paths; the Windows API is not on this machine. Mono maps the DLL names to this library
 * (AdminStudio.Utilities.dll.config). Strings arrive as UTF-8 (CharSet.Ansi under Mono); paths may
 * use Windows separators, which are read as '/' as Mono's own file calls do with MONO_IOMAP.
 *
 *   GetPrivateProfileString, WritePrivateProfileString: INI files ([section], key=value lines;
 *     names compared without case), as INIHelper reads and writes them.
 *   WNetAddConnection2: a share path (\\server\share) is a local folder here (//server/share):
 *     the connection succeeds when that folder exists.
 */
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#define ERROR_BAD_NET_NAME 67

static char *local_path(const char *path)
{
	char *copy = strdup(path ? path : "");
	for (char *c = copy; *c; c++)
		if (*c == '\\')
			*c = '/';
	return copy;
}

static char *trim(char *text)
{
	while (isspace((unsigned char)*text))
		text++;
	char *end = text + strlen(text);
	while (end > text && isspace((unsigned char)end[-1]))
		*--end = '\0';
	return text;
}

/* The file's lines, each without its line end; NULL when it can't be read. */
static char **read_lines(const char *path, int *count)
{
	char *name = local_path(path);
	FILE *file = fopen(name, "r");
	free(name);
	*count = 0;
	if (!file)
		return NULL;
	char **lines = NULL, *line = NULL;
	size_t size = 0;
	ssize_t length;
	while ((length = getline(&line, &size, file)) >= 0) {
		while (length > 0 && (line[length - 1] == '\n' || line[length - 1] == '\r'))
			line[--length] = '\0';
		lines = realloc(lines, (*count + 1) * sizeof(char *));
		lines[(*count)++] = strdup(line);
	}
	free(line);
	fclose(file);
	return lines;
}

static void free_lines(char **lines, int count)
{
	for (int i = 0; i < count; i++)
		free(lines[i]);
	free(lines);
}

/* Whether the line is the header of the named section ([name]). */
static int is_section(const char *line, const char *section)
{
	char *copy = strdup(line), *text = trim(copy);
	int match = 0;
	size_t length = strlen(text);
	if (length >= 2 && text[0] == '[' && text[length - 1] == ']') {
		text[length - 1] = '\0';
		match = section == NULL || strcasecmp(trim(text + 1), section) == 0;
	}
	free(copy);
	return match;
}

/* The value of the line when it sets the named key, else NULL (a copy to free). */
static char *key_value(const char *line, const char *key)
{
	const char *equals = strchr(line, '=');
	if (!equals)
		return NULL;
	char *name = strndup(line, equals - line);
	int match = strcasecmp(trim(name), key) == 0;
	free(name);
	if (!match)
		return NULL;
	char *value = strdup(equals + 1), *text = trim(value);
	char *result = strdup(text);
	free(value);
	return result;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *path)
{
	if (!buffer || size <= 0)
		return 0;
	int count;
	char **lines = read_lines(path, &count);
	char *found = NULL;
	for (int i = 0, inside = 0; i < count && !found; i++) {
		if (is_section(lines[i], NULL))
			inside = is_section(lines[i], section);
		else if (inside)
			found = key_value(lines[i], key);
	}
	free_lines(lines, count);
	const char *value = found ? found : (def ? def : "");
	int length = (int)strlen(value);
	if (length > size - 1)
		length = size - 1;
	memcpy(buffer, value, length);
	buffer[length] = '\0';
	free(found);
	return length;
}

/* Sets key=value in the section (a NULL value removes the key, a NULL key the whole section). */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
	int count;
	char **lines = read_lines(path, &count);
	char *name = local_path(path);
	FILE *file = fopen(name, "w");
	free(name);
	if (!file) {
		free_lines(lines, count);
		return 0;
	}
	int inside = 0, seen = 0, written = 0;
	for (int i = 0; i < count; i++) {
		if (is_section(lines[i], NULL)) {
			if (inside && !written && key && value) {
				fprintf(file, "%s=%s\n", key, value);
				written = 1;
			}
			inside = is_section(lines[i], section);
			seen |= inside;
			if (inside && !key)
				continue;
		} else if (inside) {
			if (!key)
				continue;
			char *old = key_value(lines[i], key);
			if (old) {
				free(old);
				if (value && !written)
					fprintf(file, "%s=%s\n", key, value);
				written = 1;
				continue;
			}
		}
		fprintf(file, "%s\n", lines[i]);
	}
	if (key && value && !written) {
		/* the section is new, or the last one: the key goes at the end */
		if (!seen)
			fprintf(file, "[%s]\n", section);
		fprintf(file, "%s=%s\n", key, value);
	}
	fclose(file);
	free_lines(lines, count);
	return 1;
}

typedef struct {
	int dwScope, dwType, dwDisplayType, dwUsage;
	const char *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCE;

int WNetAddConnection2(const NETRESOURCE *resource, const char *password, const char *user, int flags)
{
	struct stat info;
	char *folder = local_path(resource ? resource->lpRemoteName : NULL);
	int exists = folder[0] && stat(folder, &info) == 0 && S_ISDIR(info.st_mode);
	free(folder);
	return exists ? 0 : ERROR_BAD_NET_NAME;
}
