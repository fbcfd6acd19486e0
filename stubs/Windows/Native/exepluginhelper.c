/*
 * Stand-in for the product's native ExePluginHelper.dll, which tells what kind of setup program an
 * .exe is and unpacks files from it; that library is not on this machine. Mono maps the DLL name
 * to this library (AdminStudio.Utilities.dll.config). It knows the setups the 7z command (Debian's
 * p7zip-full, as the 7-Zip stand-in uses) can open: a self-extracting archive. Strings arrive as
 * UTF-16 (LPWStr); Windows separators in paths are read as '/'.
 *
 *   IsMsiExePackage: the archive holds setup.ini and a Windows Installer package (.msi).
 *   IsSuiteExePackage: the archive holds setup.xml.
 *   IsExePackage: the archive holds setup.ini.
 *   The Is* functions answer 1 for yes, 0 for "not this kind" (and for any file 7z can't open).
 *   UnpackFileFromExe, UnpackFileFromMsiExe, UnpackFileFromSuiteExe: extract the named entry into
 *     the target folder (keeping its relative path); non-zero when it is there afterwards.
 *   UnpackFileFromWiseExe: a Wise script can't be read by 7z, so nothing is unpacked (0).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <unistd.h>

/* The UTF-16 string as UTF-8, with '\' read as '/' (a copy to free). */
static char *utf8(const uint16_t *text)
{
	size_t length = 0;
	while (text && text[length])
		length++;
	char *result = malloc(length * 4 + 1), *out = result;
	for (size_t i = 0; i < length; i++) {
		uint32_t c = text[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < length && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
		if (c == '\\')
			c = '/';
		if (c < 0x80)
			*out++ = (char)c;
		else if (c < 0x800) {
			*out++ = (char)(0xC0 | c >> 6);
			*out++ = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			*out++ = (char)(0xE0 | c >> 12);
			*out++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*out++ = (char)(0x80 | (c & 0x3F));
		} else {
			*out++ = (char)(0xF0 | c >> 18);
			*out++ = (char)(0x80 | ((c >> 12) & 0x3F));
			*out++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*out++ = (char)(0x80 | (c & 0x3F));
		}
	}
	*out = '\0';
	return result;
}

/* Runs 7z with the arguments; its output goes to the listing when one is given (a copy to free),
 * else nowhere. Returns 7z's exit code (-1 when it can't be run). */
static int run_7z(char *const argv[], char **listing)
{
	int pipe_ends[2];
	if (pipe(pipe_ends) != 0)
		return -1;
	pid_t child = fork();
	if (child == 0) {
		dup2(pipe_ends[1], STDOUT_FILENO);
		dup2(pipe_ends[1], STDERR_FILENO);
		close(pipe_ends[0]);
		close(pipe_ends[1]);
		execvp("7z", argv);
		_exit(127);
	}
	close(pipe_ends[1]);
	size_t size = 0;
	char *text = NULL, chunk[4096];
	ssize_t count;
	while ((count = read(pipe_ends[0], chunk, sizeof chunk)) > 0) {
		if (listing) {
			text = realloc(text, size + count + 1);
			memcpy(text + size, chunk, count);
			size += count;
			text[size] = '\0';
		}
	}
	close(pipe_ends[0]);
	int status = -1;
	if (child < 0 || waitpid(child, &status, 0) < 0 || !WIFEXITED(status)) {
		free(text);
		return -1;
	}
	if (listing)
		*listing = text ? text : strdup("");
	else
		free(text);
	return WEXITSTATUS(status);
}

/* Whether the archive has an entry of that name, or (name starting with '.') one ending so;
 * names compared without case. */
static int has_entry(const char *archive, const char *name)
{
	char *listing = NULL;
	char *argv[] = { "7z", "l", "-slt", "--", (char *)archive, NULL };
	if (run_7z(argv, &listing) != 0) {
		free(listing);
		return 0;
	}
	int found = 0, entries = 0;
	for (char *line = strtok(listing, "\r\n"); line && !found; line = strtok(NULL, "\r\n")) {
		if (strncmp(line, "----------", 10) == 0)
			entries = 1;
		else if (entries && strncmp(line, "Path = ", 7) == 0) {
			const char *path = line + 7;
			size_t length = strlen(path), wanted = strlen(name);
			found = name[0] == '.'
				? length > wanted && strcasecmp(path + length - wanted, name) == 0
				: strcasecmp(path, name) == 0;
		}
	}
	free(listing);
	return found;
}

static int is_kind(const uint16_t *package, const char *entry, const char *also)
{
	char *archive = utf8(package);
	int yes = has_entry(archive, entry) && (!also || has_entry(archive, also));
	free(archive);
	return yes;
}

static int unpack(const uint16_t *package, const uint16_t *file, const uint16_t *folder)
{
	char *archive = utf8(package), *name = utf8(file), *target = utf8(folder);
	char *output = malloc(strlen(target) + 3), *unpacked = malloc(strlen(target) + strlen(name) + 2);
	sprintf(output, "-o%s", target);
	sprintf(unpacked, "%s/%s", target, name);
	char *argv[] = { "7z", "x", "-y", output, "--", archive, name, NULL };
	struct stat info;
	int done = run_7z(argv, NULL) == 0 && stat(unpacked, &info) == 0;
	free(archive);
	free(name);
	free(target);
	free(output);
	free(unpacked);
	return done;
}

int IsMsiExePackage(const uint16_t *package)
{
	return is_kind(package, "setup.ini", ".msi");
}

int IsSuiteExePackage(const uint16_t *package)
{
	return is_kind(package, "setup.xml", NULL);
}

int IsExePackage(const uint16_t *package)
{
	return is_kind(package, "setup.ini", NULL);
}

int UnpackFileFromExe(const uint16_t *package, const uint16_t *file, const uint16_t *folder)
{
	return unpack(package, file, folder);
}

int UnpackFileFromMsiExe(const uint16_t *package, const uint16_t *file, const uint16_t *folder)
{
	return unpack(package, file, folder);
}

int UnpackFileFromSuiteExe(const uint16_t *package, const uint16_t *file, const uint16_t *folder)
{
	return unpack(package, file, folder);
}

int UnpackFileFromWiseExe(const uint16_t *package, const uint16_t *folder, char *scriptFile)
{
	return 0;
}
