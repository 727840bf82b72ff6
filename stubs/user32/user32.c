/* Stands in for the Windows user32.dll window functions the client P/Invokes. There is no Windows
   window manager here: the calls return as on a desktop where they succeed, the foreground window is
   the one last brought forward, and hot keys are kept in a table so a taken key is refused. */
#include <stdint.h>

static void *foreground;
static struct { unsigned mods, vk; } hotkeys[64];

int64_t FlashWindow(void *hwnd, int invert) { return 0; }

void *SetForegroundWindow(void *hwnd) { foreground = hwnd; return (void *)1; }

void *GetForegroundWindow(void) { return foreground; }

int ShowWindowAsync(void *hwnd, int cmdShow) { return 1; }

int RegisterHotKey(void *hwnd, int id, unsigned mods, unsigned vk)
{
    int free = -1;
    for (int i = 0; i < 64; i++) {
        if (hotkeys[i].vk == 0) { if (free < 0) free = i; }
        else if (hotkeys[i].mods == mods && hotkeys[i].vk == vk) return 0;
    }
    if (free < 0 || vk == 0) return 0;
    hotkeys[free].mods = mods; hotkeys[free].vk = vk;
    return 1;
}
