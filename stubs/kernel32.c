/*
 * Stand-in for Windows' Kernel32.dll, for Mono on Linux: only GetUserDefaultLCID, the one call the
 * form makes. It answers the Windows locale ID of the POSIX locale named in LC_ALL, else in LANG:
 * the German variants get their own IDs, anything else is English (United States), 1033.
 * Built by src/SW_Updater.csproj into libkernel32.so; src/App.config maps Kernel32.dll to it.
 */
#include <stdlib.h>
#include <string.h>

int GetUserDefaultLCID(void)
{
	static const struct { const char *name; int lcid; } ids[] = {
		{ "de_DE", 1031 }, { "de_CH", 2055 }, { "de_AT", 3079 }, { "de_LU", 4103 }, { "de_LI", 5127 }
	};
	const char *locale = getenv("LC_ALL");
	size_t i;

	if (locale == NULL || *locale == '\0')
		locale = getenv("LANG");
	for (i = 0; locale != NULL && i < sizeof ids / sizeof ids[0]; i++)
		if (strncmp(locale, ids[i].name, 5) == 0)
			return ids[i].lcid;
	return 1033;
}
