/*
 * Stand-in for ShowWindow of Windows' user32.dll, for Program under Mono on Linux, where a
 * program has no console window to hide: it changes nothing and answers that the window was not
 * visible before.
 */
int ShowWindow( void *window, int show )
{
	return 0;
}
