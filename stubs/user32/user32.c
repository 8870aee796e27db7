/*
 * Stand-in for the user32.dll functions the floating windows (GALDALIA.ElectronInvoice.Plugin Frm_expand, SuspensionForm) use to draw a
 * layered window. There is no Windows desktop: the screen DC is a token handle and UpdateLayeredWindow draws
 * nothing; the windows themselves are shown by WinForms.
 */
#include <stdint.h>

void *GetDC(void *hwnd)
{
    (void)hwnd;
    return (void *)1;
}

int ReleaseDC(void *hwnd, void *hdc)
{
    (void)hwnd;
    (void)hdc;
    return 1;
}

int UpdateLayeredWindow(void *hwnd, void *hdcDst, void *pptDst, void *psize, void *hdcSrc, void *pptSrc,
                        int crKey, void *pblend, int dwFlags)
{
    (void)hwnd; (void)hdcDst; (void)pptDst; (void)psize; (void)hdcSrc; (void)pptSrc; (void)crKey; (void)pblend; (void)dwFlags;
    return 1;
}
