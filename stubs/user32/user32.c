/*
 * Stand-in for Windows' user32.dll, built as libuser32.so beside AI_BUDDY.exe so that Mono finds it
 * for [DllImport("user32.dll")]. It holds the calls AI_BUDDY's start and launches and SurferBuddy's QuickView reach. There are
 * no system-wide input hooks on this host: a hook is given a handle, and it is never called. The
 * display runs at 96 dpi.
 */
#include <stdint.h>

static intptr_t lastHook;

/* Each hook gets a handle of its own; it is never called. */
intptr_t SetWindowsHookEx(int idHook, void *proc, intptr_t module, unsigned threadId)
{
    return ++lastHook;
}

int UnhookWindowsHookEx(intptr_t hook)
{
    return hook >= 1 && hook <= lastHook;
}

unsigned GetDpiForSystem(void)
{
    return 96;
}

/* No native child windows of a given class live inside Mono's windows here. */
intptr_t FindWindowEx(intptr_t parent, intptr_t childAfter, const void *className, const void *windowTitle)
{
    return 0;
}

/* Mono's window handles carry no parent link that native code can read. */
intptr_t GetParent(intptr_t window)
{
    return 0;
}
