/* Stand-in for the Bluetooth stack's shell library export (BTMShell.dll): not the stack itself.
 * MSBtGetBppSupportedFormats answers from the stand-in's device file, the one that
 * BTMSTACK_DEVICE_FILE names, else btdevices.txt in the program's folder: a line
 * "formats <address> <mask>" gives the print formats of the device at that address.
 * Made again in stubs/ with: x86_64-w64-mingw32-gcc -shared -O2 -s -o BTMShell.dll BTMShell.c */
#include <windows.h>
#include <stdio.h>
#include <wchar.h>

__declspec(dllexport) int __stdcall MSBtGetBppSupportedFormats(const wchar_t *address, unsigned short *formats)
{
    wchar_t path[MAX_PATH];
    wchar_t line[512];
    wchar_t keyword[16];
    wchar_t lineAddress[64];
    int mask;
    int result = 1;
    FILE *file;
    DWORD length = GetEnvironmentVariableW(L"BTMSTACK_DEVICE_FILE", path, MAX_PATH);

    if (length == 0)
    {
        length = GetModuleFileNameW(NULL, path, MAX_PATH);
        while (length > 0 && path[length - 1] != L'\\' && path[length - 1] != L'/')
        {
            length--;
        }
        if (length + wcslen(L"btdevices.txt") >= MAX_PATH)
        {
            return 1;
        }
        wcscpy(path + length, L"btdevices.txt");
    }
    else if (length >= MAX_PATH)
    {
        return 1;
    }

    file = _wfopen(path, L"r");
    if (file == NULL)
    {
        return 1;
    }
    while (result != 0 && fgetws(line, sizeof(line) / sizeof(line[0]), file) != NULL)
    {
        if (swscanf(line, L"%15ls %63ls %i", keyword, lineAddress, &mask) == 3 &&
            wcscmp(keyword, L"formats") == 0 && _wcsicmp(lineAddress, address) == 0)
        {
            *formats = (unsigned short)mask;
            result = 0;
        }
    }
    fclose(file);
    return result;
}
