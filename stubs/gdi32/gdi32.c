/*
 * Stand-in for the gdi32.dll functions the floating windows (GALDALIA.ElectronInvoice.Plugin) use around UpdateLayeredWindow. Memory DCs
 * are token handles; the bitmap handle comes from Mono's Bitmap.GetHbitmap, a libgdiplus image, so
 * DeleteObject frees it there.
 */
#include <dlfcn.h>
#include <stddef.h>

void *CreateCompatibleDC(void *hdc)
{
    (void)hdc;
    return (void *)1;
}

void *SelectObject(void *hdc, void *obj)
{
    (void)hdc;
    (void)obj;
    return NULL;
}

int DeleteObject(void *obj)
{
    static int (*dispose)(void *);
    if (!dispose)
    {
        void *gdiplus = dlopen("libgdiplus.so.0", RTLD_LAZY);
        dispose = gdiplus ? (int (*)(void *))dlsym(gdiplus, "GdipDisposeImage") : NULL;
    }
    if (obj && dispose)
    {
        dispose(obj);
    }
    return 1;
}

int DeleteDC(void *hdc)
{
    (void)hdc;
    return 1;
}
