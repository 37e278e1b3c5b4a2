/* Stand-in for Windows' mapi32.dll: the four MAPI entry points that MAPIRaw and the stand-in Outlook
 * call. Built with gcc as libmapi32.so next to MAPIRaw.dll, where Mono finds it for "mapi32.dll". */
#include <stdlib.h>

#define S_OK 0
#define MAPI_E_NOT_ENOUGH_MEMORY 0x8007000E

int MAPIInitialize(void *lpMapiInit)
{
    return S_OK;
}

void MAPIUninitialize(void)
{
}

/* One block a call; a caller that needs several parts lays them out inside one block. */
unsigned int MAPIAllocateBuffer(unsigned int cbSize, void **lppBuffer)
{
    *lppBuffer = calloc(1, cbSize ? cbSize : 1);
    return *lppBuffer ? S_OK : MAPI_E_NOT_ENOUGH_MEMORY;
}

unsigned int MAPIFreeBuffer(void *lpBuffer)
{
    free(lpBuffer);
    return S_OK;
}
