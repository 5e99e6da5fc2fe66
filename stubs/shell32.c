/*
 * Stand-in for the Windows shell's shell32.dll, which is not here. Built as libshell32.so, Mono
 * finds it for FileAssociations' DllImport("shell32.dll"). SHChangeNotify only writes the event
 * and flags it receives to standard error; there is no shell to tell.
 */
#include <stdio.h>

void SHChangeNotify(int eventId, int flags, void *item1, void *item2)
{
	fprintf(stderr, "SHChangeNotify: event 0x%08x, flags 0x%04x\n", (unsigned)eventId, (unsigned)flags);
}
