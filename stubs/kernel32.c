/*
 * Stand-in for FormatMessage and LocalFree of Windows' kernel32.dll, for Win32Error under Mono on
 * Linux. FormatMessage serves FORMAT_MESSAGE_ALLOCATE_BUFFER: it allocates the system's message
 * text for the Win32 codes that the Service Control Manager stand-in sets, and returns its length;
 * for a code it doesn't know it returns 0. Mono maps kernel32.dll to itself: tsvcctl.exe.config
 * beside the program sends it here.
 */
#include <errno.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_MR_MID_NOT_FOUND 317

static const struct { unsigned code; const char *text; } messages[] =
{
	{ 5, "Access is denied." },
	{ 1056, "An instance of the service is already running." },
	{ 1060, "The specified service does not exist as an installed service." },
	{ 1062, "The service has not been started." },
	{ 1073, "The specified service already exists." },
};

unsigned FormatMessage( unsigned flags, const void *source, unsigned id, unsigned language, char **buffer,
	unsigned size, void *arguments )
{
	size_t i;
	for( i = 0; i < sizeof messages / sizeof messages[0]; i++ )
	{
		if( messages[i].code == id )
		{
			*buffer = strdup( messages[i].text );
			return strlen( *buffer );
		}
	}
	errno = ERROR_MR_MID_NOT_FOUND;
	return 0;
}

void *LocalFree( void *memory )
{
	free( memory );
	return NULL;
}
