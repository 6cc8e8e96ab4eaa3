/*
 * Stand-in for the Windows GDI calls (gdi32.dll, user32.dll) that ScanDAL's DocumentScan.CopyToBpp
 * makes to turn a page into grey (8 bpp) or black and white (1 bpp): device contexts, a DIB section
 * and BitBlt. Mono's System.Drawing hands out libgdiplus bitmaps as HBITMAPs (Bitmap.GetHbitmap,
 * Bitmap.FromHbitmap), so the DIB section made here is a libgdiplus bitmap too, and BitBlt copies
 * the source pixels into it as grey values (1 bpp: black below the middle grey, else white).
 * libgdiplus is opened at run time; mapped in place of gdi32/user32 by ScanDAL.dll.config.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define PixelFormat32bppARGB 0x26200A
#define ImageLockModeRead 1
#define ImageLockModeWrite 2

typedef struct { int x, y, width, height; } GpRect;
/* BitmapData as libgdiplus fills it; the tail is room for the fields libgdiplus adds. */
typedef struct { unsigned int width, height; int stride; int format; void *scan0; uintptr_t reserved; char rest[256]; } LockData;

typedef int (*CreateFromScan0)(int, int, int, int, void *, void **);
typedef int (*LockBits)(void *, const GpRect *, unsigned int, int, LockData *);
typedef int (*UnlockBits)(void *, LockData *);
typedef int (*GetDim)(void *, unsigned int *);
typedef int (*Dispose)(void *);

static void *gdiplus;
static CreateFromScan0 pCreate;
static LockBits pLock;
static UnlockBits pUnlock;
static GetDim pWidth, pHeight;
static Dispose pDispose;

static int load(void)
{
    if (gdiplus) return 1;
    gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW);
    if (!gdiplus) gdiplus = dlopen("libgdiplus.so", RTLD_NOW);
    if (!gdiplus) return 0;
    pCreate = (CreateFromScan0)dlsym(gdiplus, "GdipCreateBitmapFromScan0");
    pLock = (LockBits)dlsym(gdiplus, "GdipBitmapLockBits");
    pUnlock = (UnlockBits)dlsym(gdiplus, "GdipBitmapUnlockBits");
    pWidth = (GetDim)dlsym(gdiplus, "GdipGetImageWidth");
    pHeight = (GetDim)dlsym(gdiplus, "GdipGetImageHeight");
    pDispose = (Dispose)dlsym(gdiplus, "GdipDisposeImage");
    return pCreate && pLock && pUnlock && pWidth && pHeight && pDispose;
}

/* The DIB sections made here, with their colour depth. */
typedef struct Dib { void *bitmap; int bpp; struct Dib *next; } Dib;
static Dib *dibs;

typedef struct { void *selected; } DC;

typedef struct { uint32_t biSize; int32_t biWidth, biHeight; int16_t biPlanes, biBitCount; } BitmapInfoHeader;

void *GetDC(void *hwnd) { (void)hwnd; return (void *)1; }
int ReleaseDC(void *hwnd, void *hdc) { (void)hwnd; (void)hdc; return 1; }

void *CreateCompatibleDC(void *hdc) { (void)hdc; return calloc(1, sizeof(DC)); }
int DeleteDC(void *hdc) { free(hdc); return 1; }

void *SelectObject(void *hdc, void *obj)
{
    DC *dc = (DC *)hdc;
    void *old = dc->selected;
    dc->selected = obj;
    return old;
}

void *CreateDIBSection(void *hdc, const BitmapInfoHeader *bmi, unsigned int usage, void **bits, void *section, unsigned int offset)
{
    (void)hdc; (void)usage; (void)section; (void)offset;
    void *bitmap = NULL;
    int height = bmi->biHeight < 0 ? -bmi->biHeight : bmi->biHeight;
    if (!load() || pCreate(bmi->biWidth, height, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0) return NULL;
    Dib *d = (Dib *)malloc(sizeof(Dib));
    d->bitmap = bitmap;
    d->bpp = bmi->biBitCount;
    d->next = dibs;
    dibs = d;
    if (bits) *bits = NULL;
    return bitmap;
}

static int bppOf(void *bitmap)
{
    for (Dib *d = dibs; d; d = d->next) if (d->bitmap == bitmap) return d->bpp;
    return 32;
}

int BitBlt(void *hdcDst, int xDst, int yDst, int w, int h, void *hdcSrc, int xSrc, int ySrc, int rop)
{
    (void)rop;
    void *dst = ((DC *)hdcDst)->selected, *src = ((DC *)hdcSrc)->selected;
    unsigned int sw, sh, dw, dh;
    if (!load() || !dst || !src) return 0;
    pWidth(src, &sw); pHeight(src, &sh); pWidth(dst, &dw); pHeight(dst, &dh);
    if (xSrc + w > (int)sw) w = sw - xSrc;
    if (ySrc + h > (int)sh) h = sh - ySrc;
    if (xDst + w > (int)dw) w = dw - xDst;
    if (yDst + h > (int)dh) h = dh - yDst;
    if (w <= 0 || h <= 0) return 1;

    GpRect rs = { xSrc, ySrc, w, h }, rd = { xDst, yDst, w, h };
    LockData s, d;
    memset(&s, 0, sizeof s); memset(&d, 0, sizeof d);
    if (pLock(src, &rs, ImageLockModeRead, PixelFormat32bppARGB, &s) != 0) return 0;
    if (pLock(dst, &rd, ImageLockModeWrite, PixelFormat32bppARGB, &d) != 0) { pUnlock(src, &s); return 0; }
    int bpp = bppOf(dst);
    for (int y = 0; y < h; y++)
    {
        const uint32_t *in = (const uint32_t *)((const char *)s.scan0 + (long)y * s.stride);
        uint32_t *out = (uint32_t *)((char *)d.scan0 + (long)y * d.stride);
        for (int x = 0; x < w; x++)
        {
            uint32_t p = in[x];
            uint32_t grey = (((p >> 16) & 0xFF) * 299 + ((p >> 8) & 0xFF) * 587 + (p & 0xFF) * 114) / 1000;
            if (bpp == 1) grey = grey < 128 ? 0 : 255;
            out[x] = 0xFF000000u | (grey << 16) | (grey << 8) | grey;
        }
    }
    pUnlock(dst, &d);
    pUnlock(src, &s);
    return 1;
}

int DeleteObject(void *obj)
{
    Dib **link = &dibs;
    while (*link && (*link)->bitmap != obj) link = &(*link)->next;
    if (*link) { Dib *d = *link; *link = d->next; free(d); }
    if (obj && load()) pDispose(obj);
    return 1;
}
