/* Stand-in for the Windows User32 library where there is none (Mono on Linux): PostMessage, SetActiveWindow
 * and GetForegroundWindow. PostMessage: ZwMigrator reports its silent jobs' results with it, to the window
 * named by /feedback. A window here is the file window-<handle> in the temp folder (TMPDIR, else /tmp); each
 * posted message is queued at its end as a line "msg wParam lParam". SetActiveWindow and
 * GetForegroundWindow: the plug-in's dialogs hand the drawing's window the input with them while the user
 * picks in it; the window last made active is the foreground window. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static intptr_t active;

intptr_t PostMessage(int hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
    const char *tmp = getenv("TMPDIR");
    char path[4096];
    FILE *window;
    snprintf(path, sizeof path, "%s/window-%d", tmp && *tmp ? tmp : "/tmp", hWnd);
    if (!(window = fopen(path, "a")))
        return 0;
    fprintf(window, "%d %ld %ld\n", msg, (long)wParam, (long)lParam);
    return fclose(window) == 0;
}

intptr_t SetActiveWindow(intptr_t hWnd)
{
    intptr_t previous = active;
    active = hWnd;
    return previous;
}

intptr_t GetForegroundWindow(void)
{
    return active;
}
