/*
 * Stand-in for the Service Control Manager calls of Windows' advapi32.dll, so that tsvcctl runs
 * under Mono on Linux. It exports the calls that Win32Service makes, under their plain names with
 * ANSI strings, and starts no process: a service is a record file in the folder named by SCM_DIR,
 * under the service's name in lower case, so names match case-insensitively. The record holds
 * five lines: name, binary path, display name, description, and "running" or "stopped".
 * A failing call returns 0 and sets errno to the Win32 error code, which Mono reads back as the
 * last Win32 error.
 */
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ERROR_ACCESS_DENIED 5
#define ERROR_SERVICE_ALREADY_RUNNING 1056
#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define ERROR_SERVICE_NOT_ACTIVE 1062
#define ERROR_SERVICE_EXISTS 1073

#define SERVICE_WIN32_OWN_PROCESS 0x10
#define SERVICE_STOPPED 1
#define SERVICE_RUNNING 4

enum { NAME, BINARY, DISPLAY, DESCRIPTION, STATE, FIELDS };
typedef char record[FIELDS][4096];

typedef struct
{
	unsigned dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode;
	unsigned dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
} SERVICE_STATUS;

/* The manager's handle is the folder's path, a service's handle the path of its record. */
static char *record_path( const char *dir, const char *name )
{
	char *path = malloc( strlen( dir ) + strlen( name ) + 2 ), *p;
	sprintf( path, "%s/%s", dir, name );
	for( p = path + strlen( dir ) + 1; *p; p++ )
		*p = tolower( (unsigned char)*p );
	return path;
}

static int load( const char *path, record r )
{
	FILE *f = fopen( path, "r" );
	int i;
	if( !f )
	{
		errno = ERROR_SERVICE_DOES_NOT_EXIST;
		return 0;
	}
	for( i = 0; i < FIELDS; i++ )
	{
		if( !fgets( r[i], sizeof r[i], f ) )
			r[i][0] = 0;
		r[i][strcspn( r[i], "\n" )] = 0;
	}
	fclose( f );
	return 1;
}

static int save( const char *path, record r, const char *mode )
{
	FILE *f = fopen( path, mode );
	int i;
	if( !f )
	{
		if( errno == EEXIST )
			errno = ERROR_SERVICE_EXISTS;
		return 0;
	}
	for( i = 0; i < FIELDS; i++ )
		fprintf( f, "%s\n", r[i] );
	return fclose( f ) == 0;
}

void *OpenSCManager( const char *machine, const char *database, unsigned desiredAccess )
{
	const char *dir = getenv( "SCM_DIR" );
	if( !dir )
	{
		errno = ERROR_ACCESS_DENIED;
		return NULL;
	}
	return strdup( dir );
}

void *CreateService( void *scm, const char *name, const char *display, unsigned desiredAccess, unsigned type,
	unsigned start, unsigned errorControl, const char *binary, const char *group, unsigned *tag,
	const char *dependencies, const char *user, const char *password )
{
	char *path = record_path( scm, name );
	record r = { "", "", "", "", "stopped" };
	snprintf( r[NAME], sizeof r[NAME], "%s", name );
	snprintf( r[BINARY], sizeof r[BINARY], "%s", binary ? binary : "" );
	snprintf( r[DISPLAY], sizeof r[DISPLAY], "%s", display ? display : name );
	/* "x" fails with EEXIST when a record of that name is there already. */
	if( !save( path, r, "wx" ) )
	{
		free( path );
		return NULL;
	}
	return path;
}

/* Only the description is set, SERVICE_DESCRIPTION being a pointer to its text. */
int ChangeServiceConfig2( void *service, unsigned level, void *info )
{
	const char *text = *(const char **)info;
	record r;
	if( !load( service, r ) )
		return 0;
	snprintf( r[DESCRIPTION], sizeof r[DESCRIPTION], "%s", text ? text : "" );
	return save( service, r, "w" );
}

void *OpenService( void *scm, const char *name, unsigned desiredAccess )
{
	char *path = record_path( scm, name );
	if( access( path, F_OK ) != 0 )
	{
		free( path );
		errno = ERROR_SERVICE_DOES_NOT_EXIST;
		return NULL;
	}
	return path;
}

static int set_state( void *service, const char *from, const char *to, int error )
{
	record r;
	if( !load( service, r ) )
		return 0;
	if( strcmp( r[STATE], from ) != 0 )
	{
		errno = error;
		return 0;
	}
	strcpy( r[STATE], to );
	return save( service, r, "w" );
}

int StartService( void *service, unsigned argc, const char **argv )
{
	return set_state( service, "stopped", "running", ERROR_SERVICE_ALREADY_RUNNING );
}

int QueryServiceStatus( void *service, SERVICE_STATUS *status )
{
	record r;
	if( !load( service, r ) )
		return 0;
	memset( status, 0, sizeof *status );
	status->dwServiceType = SERVICE_WIN32_OWN_PROCESS;
	status->dwCurrentState = strcmp( r[STATE], "running" ) == 0 ? SERVICE_RUNNING : SERVICE_STOPPED;
	return 1;
}

/* Every control stops the service; SERVICE_CONTROL_STOP is the only one that Win32Service sends. */
int ControlService( void *service, unsigned control, SERVICE_STATUS *status )
{
	return set_state( service, "running", "stopped", ERROR_SERVICE_NOT_ACTIVE ) &&
		QueryServiceStatus( service, status );
}

int DeleteService( void *service )
{
	if( unlink( service ) != 0 )
	{
		errno = ERROR_SERVICE_DOES_NOT_EXIST;
		return 0;
	}
	return 1;
}

int CloseServiceHandle( void *handle )
{
	free( handle );
	return 1;
}
