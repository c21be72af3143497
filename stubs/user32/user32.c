/* Stand-in for the two user32.dll functions the client calls (not part of the product), which Mono
   does not have: MessageBeep rings the terminal bell, FlashWindowEx does nothing and returns 0.
   Built as libuser32.so beside ViperClient.exe, where Mono finds it for DllImport("user32.dll"). */
#include <stdio.h>

int MessageBeep(int type)
{
    fputc('\a', stderr);
    return 1;
}

int FlashWindowEx(void *info)
{
    return 0;
}
