/* REMPLAÇANT (stand-in) de user32.dll et Shell32.dll, compilé seulement hors de Windows.
 * Windows est l'hôte du programme : il n'est pas refait ici. Chaque fonction importée par le
 * code écrit une ligne (son nom et ses arguments) sur la sortie standard, et l'ajoute au fichier
 * nommé par $STUBS_LOG quand il est défini. */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>

static void ecrire(const char *format, ...)
{
    char ligne[512];
    va_list args;
    va_start(args, format);
    vsnprintf(ligne, sizeof ligne, format, args);
    va_end(args);
    printf("%s\n", ligne);
    fflush(stdout);
    const char *journal = getenv("STUBS_LOG");
    FILE *f = journal ? fopen(journal, "a") : NULL;
    if (f) { fprintf(f, "%s\n", ligne); fclose(f); }
}

void keybd_event(unsigned char bVk, unsigned char bScan, unsigned int dwFlags, void *dwExtraInfo)
{
    ecrire("user32.dll keybd_event 0x%02X %s", bVk, (dwFlags & 0x0002) ? "up" : "down");
}

int LockWorkStation(void)
{
    ecrire("user32.dll LockWorkStation");
    return 1;
}

int GetWindowLong(void *hWnd, int nIndex)
{
    ecrire("user32.dll GetWindowLong %p %d", hWnd, nIndex);
    return 0;
}

int SetWindowLong(void *hWnd, int nIndex, int dwNewLong)
{
    ecrire("user32.dll SetWindowLong %p %d 0x%X", hWnd, nIndex, dwNewLong);
    return 0;
}

unsigned int SHEmptyRecycleBin(void *hwnd, const void *pszRootPath, unsigned int dwFlags)
{
    ecrire("Shell32.dll SHEmptyRecycleBin 0x%X", dwFlags);
    return 0;
}
