/* Stand-in for Alibre Design, the CAD host program, which is not rebuilt here. While it runs it is
 * the "Alibre" process that AiCreateBom.exe and AiExplosion3D.exe look for (its process name is its
 * file name, AlibreDesign), and it registers the AlibreX automation hook in the stand-in running
 * object table that Marshal.cs reads: <temp>/AlibreX.AutomationHook.rot holds its process id. The
 * assemblies themselves are read by AlibreX.dll. Ctrl+C (or kill) stops it and revokes the entry. */
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

static char rot[4096];

static void stop(int signal)
{
    remove(rot);
    _exit(0);
}

int main(void)
{
    const char *temp = getenv("TMPDIR");
    snprintf(rot, sizeof rot, "%s/AlibreX.AutomationHook.rot", temp && *temp ? temp : "/tmp");
    FILE *entry = fopen(rot, "w");
    if (entry == NULL) { perror(rot); return 1; }
    fprintf(entry, "%d\n", (int)getpid());
    fclose(entry);
    signal(SIGINT, stop);
    signal(SIGTERM, stop);
    printf("Alibre Design stand-in running (process %d). Ctrl+C stops it.\n", (int)getpid());
    fflush(stdout);
    for (;;) pause();
}
