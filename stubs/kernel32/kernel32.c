/*
 * Stand-in for the kernel32.dll functions the project imports (SetDllDirectory, SetErrorMode).
 * Mono has no kernel32; these answer as Windows does so that the callers go on.
 */
static unsigned int error_mode;

/* SetDllDirectory: the folder only widens the Windows DLL search; Mono finds libraries by its own rules. */
int SetDllDirectory(const void *path)
{
    (void)path;
    return 1;
}

int SetDllDirectoryA(const char *path) { return SetDllDirectory(path); }
int SetDllDirectoryW(const void *path) { return SetDllDirectory(path); }

/* SetErrorMode: keeps the new mode and answers the previous one. */
unsigned int SetErrorMode(unsigned int mode)
{
    unsigned int previous = error_mode;
    error_mode = mode;
    return previous;
}
