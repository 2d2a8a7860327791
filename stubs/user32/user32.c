/*
 * Stand-in for Windows' user32.dll, built as libuser32.so beside AI_BUDDY.exe so that Mono finds it
 * for [DllImport("user32.dll")]. It holds the calls AI_BUDDY's start and launches and SurferBuddy's QuickView reach. There are
 * no system-wide input hooks on this host: a hook is given a handle and recorded, and it is never
 * called. The display runs at 96 dpi.
 */
#include <stdint.h>

typedef intptr_t (*HookProc)(int code, intptr_t wParam, intptr_t lParam);

#define MAX_HOOKS 16
static HookProc hooks[MAX_HOOKS];

/* Returns the hook's slot + 1 as its handle; 0 when all slots are taken. */
intptr_t SetWindowsHookEx(int idHook, HookProc proc, intptr_t module, unsigned threadId)
{
    for (int slot = 0; slot < MAX_HOOKS; slot++)
    {
        if (hooks[slot] == 0)
        {
            hooks[slot] = proc;
            return slot + 1;
        }
    }
    return 0;
}

int UnhookWindowsHookEx(intptr_t hook)
{
    if (hook < 1 || hook > MAX_HOOKS || hooks[hook - 1] == 0) return 0;
    hooks[hook - 1] = 0;
    return 1;
}

/* A hook is never called here, so there is no next hook to call. */
intptr_t CallNextHookEx(intptr_t hook, int code, intptr_t wParam, intptr_t lParam)
{
    return 0;
}

/* No key state is seen system-wide: every key reads as up. */
short GetAsyncKeyState(int virtualKey)
{
    return 0;
}

intptr_t GetForegroundWindow(void)
{
    return 0;
}

/* Windows are not nested across programs here: a window is its own root. */
intptr_t GetAncestor(intptr_t window, unsigned flags)
{
    return window;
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
