/* Stand-in for SmartMirror.exe, the mirror program that Updater stops and starts; it is not part of this project.
   Appends "started version <text of version.dat>" to SmartMirror.log in its working folder, then waits until it is stopped. */
#include <stdio.h>
#include <string.h>
#include <unistd.h>

int main(void)
{
    char version[64] = "";
    char *text = version;
    FILE *file = fopen("version.dat", "r");
    if (file)
    {
        fgets(version, sizeof version, file);
        fclose(file);
    }
    if (strncmp(text, "\xEF\xBB\xBF", 3) == 0)
        text += 3;
    file = fopen("SmartMirror.log", "a");
    if (file)
    {
        fprintf(file, "started version %s\n", text);
        fclose(file);
    }
    for (;;)
        pause();
}
