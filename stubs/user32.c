/* Stand-in for user32.dll off Windows: the two functions that src/NativeMethods.cs imports, built as
   libuser32.dll.so beside the exe, where Mono looks for "user32.dll". It moves no window: it writes
   each call with its arguments on standard error, so a run shows what reached user32. */
#include <stdint.h>
#include <stdio.h>

int ReleaseCapture(void)
{
    fprintf(stderr, "user32: ReleaseCapture()\n");
    return 1;
}

int SendMessage(intptr_t hWnd, int Msg, int wParam, int lParam)
{
    fprintf(stderr, "user32: SendMessage(0x%lx, 0x%x, %d, %d)\n", (long)hWnd, Msg, wParam, lParam);
    return 0;
}
