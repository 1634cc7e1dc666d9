/*
 * Stand-in for the Windows API that SuperMag.Win imports from user32.dll and gdi32.dll, for
 * running SuperMag under Mono on an X display (see stubs/mono.config). Not part of the program:
 * the desktop is the X screen, the cursor is the X pointer, the low-level mouse hook is a thread
 * that polls the pointer, and hot keys are X key grabs on the root window. It also answers
 * libgdiplus's GdipCreateBitmapFromHBITMAP for its own bitmap handles, which Image.FromHbitmap
 * passes there. Handles are small ints, as SuperMag keeps them.
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/keysym.h>
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <unistd.h>

typedef struct { int x, y; } POINT;
typedef struct { POINT pt; uint32_t mouseData, flags, time; uintptr_t extraInfo; } MSLLHOOKSTRUCT;
typedef intptr_t (*HOOKPROC)(int code, intptr_t wParam, intptr_t lParam);

enum { FREE, DESKTOP_DC, MEMORY_DC, BITMAP };
typedef struct { int kind, width, height, selected; uint32_t *pixels; } Object;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;
static Object *objects;                 /* handle = index; 1 is the stock 1x1 bitmap of a new DC */
static int objectCount;
static XImage *snapshot;                /* the screen as read when the mouse hook was started */
static volatile int hookGeneration, hooking;
static pthread_mutex_t hookLock = PTHREAD_MUTEX_INITIALIZER;  /* held while the hook is called */
static pthread_t hookThread;
static POINT hookPoint;                 /* the pointer as the hook last saw it */

typedef struct { intptr_t hWnd; int id, vk; unsigned modifiers; KeyCode code; } HotKey;
static HotKey hotKeys[16];
static int hotKeyCount, listening;

static Display *X(void)
{
    if (!display)
    {
        display = XOpenDisplay(NULL);
    }
    return display;
}

static int NewObject(int kind, int width, int height)
{
    int h = 2;
    pthread_mutex_lock(&lock);
    if (!objects)
    {
        objectCount = 2;
        objects = calloc(objectCount, sizeof(Object));
        objects[1] = (Object){ BITMAP, 1, 1, 0, calloc(1, 4) };
    }
    while (h < objectCount && objects[h].kind != FREE)
    {
        h++;
    }
    if (h == objectCount)
    {
        objects = realloc(objects, ++objectCount * sizeof(Object));
    }
    objects[h] = (Object){ kind, width, height, 1, NULL };
    if (kind == BITMAP)
    {
        objects[h].pixels = calloc((size_t)width * height, 4);
    }
    pthread_mutex_unlock(&lock);
    return h;
}

static Object *Get(int h, int kind)
{
    return (h > 0 && h < objectCount && objects[h].kind == kind) ? &objects[h] : NULL;
}

static XImage *ReadScreen(void)
{
    Window root = DefaultRootWindow(X());
    return XGetImage(X(), root, 0, 0, DisplayWidth(X(), 0), DisplayHeight(X(), 0), AllPlanes, ZPixmap);
}

int GetCursorPos(POINT *point)
{
    Window root, child;
    int x, y;
    unsigned mask;
    pthread_mutex_lock(&lock);
    int ok = X() && XQueryPointer(X(), DefaultRootWindow(X()), &root, &child, &point->x, &point->y, &x, &y, &mask);
    pthread_mutex_unlock(&lock);
    return ok;
}

int GetDesktopWindow(void)
{
    return 0x10010;
}

int GetWindowDC(int hWnd)
{
    return (hWnd == 0x10010 && X()) ? NewObject(DESKTOP_DC, 0, 0) : 0;
}

static int Delete(int h, int kind)
{
    pthread_mutex_lock(&lock);
    Object *o = h > 1 ? Get(h, kind) : NULL;
    if (o)
    {
        free(o->pixels);
        o->kind = FREE;
    }
    pthread_mutex_unlock(&lock);
    return o != NULL;
}

int ReleaseDC(int hWnd, int hDC)
{
    return Delete(hDC, DESKTOP_DC);
}

int CreateCompatibleDC(int hDC)
{
    return NewObject(MEMORY_DC, 0, 0);
}

int CreateCompatibleBitmap(int hDC, int width, int height)
{
    return (width > 0 && height > 0) ? NewObject(BITMAP, width, height) : 0;
}

int SelectObject(int hDC, int hObject)
{
    pthread_mutex_lock(&lock);
    Object *dc = Get(hDC, MEMORY_DC);
    int previous = 0;
    if (dc && Get(hObject, BITMAP))
    {
        previous = dc->selected;
        dc->selected = hObject;
    }
    pthread_mutex_unlock(&lock);
    return previous;
}

int DeleteDC(int hDC)
{
    return Delete(hDC, MEMORY_DC) || Delete(hDC, DESKTOP_DC);
}

int DeleteObject(int hObject)
{
    return Delete(hObject, BITMAP);
}

/* Copies the source rectangle of the desktop to the destination rectangle of the bitmap selected
   into a memory DC, scaled to the nearest pixel; outside the screen is black. */
int StretchBlt(int hDCDest, int xDest, int yDest, int widthDest, int heightDest, int hDCSrc, int xSrc, int ySrc, int widthSrc, int heightSrc, unsigned rasterOp)
{
    pthread_mutex_lock(&lock);
    Object *dc = Get(hDCDest, MEMORY_DC);
    Object *bitmap = dc ? Get(dc->selected, BITMAP) : NULL;
    XImage *screen = NULL;
    if (bitmap && Get(hDCSrc, DESKTOP_DC) && widthDest > 0 && heightDest > 0 && widthSrc > 0 && heightSrc > 0)
    {
        screen = hooking ? snapshot : ReadScreen();
    }
    if (screen)
    {
        for (int i = 0; i < heightDest; i++)
        {
            for (int j = 0; j < widthDest; j++)
            {
                int x = xSrc + j * widthSrc / widthDest, y = ySrc + i * heightSrc / heightDest;
                int tx = xDest + j, ty = yDest + i;
                if (tx >= 0 && ty >= 0 && tx < bitmap->width && ty < bitmap->height)
                {
                    int inside = x >= 0 && y >= 0 && x < screen->width && y < screen->height;
                    bitmap->pixels[ty * bitmap->width + tx] = 0xFF000000 | (inside ? XGetPixel(screen, x, y) : 0);
                }
            }
        }
        if (screen != snapshot)
        {
            XDestroyImage(screen);
        }
    }
    pthread_mutex_unlock(&lock);
    return screen != NULL;
}

static void *PollPointer(void *hookProc)
{
    int generation = hookGeneration;
    POINT point;
    while (hooking && generation == hookGeneration)
    {
        if (GetCursorPos(&point) && (point.x != hookPoint.x || point.y != hookPoint.y))
        {
            MSLLHOOKSTRUCT data = { point, 0, 0, 0, 0 };
            hookPoint = point;
            pthread_mutex_lock(&hookLock);
            if (hooking && generation == hookGeneration)
            {
                ((HOOKPROC)hookProc)(0, 0x0200, (intptr_t)&data);  /* HC_ACTION, WM_MOUSEMOVE */
            }
            pthread_mutex_unlock(&hookLock);
        }
        usleep(10000);
    }
    return NULL;
}

intptr_t SetWindowsHookEx(int idHook, HOOKPROC hookProc, intptr_t hMod, int threadId)
{
    if (idHook != 14 || hooking || !GetCursorPos(&hookPoint))       /* WH_MOUSE_LL */
    {
        return 0;
    }
    pthread_mutex_lock(&lock);
    if (snapshot)
    {
        XDestroyImage(snapshot);
    }
    snapshot = ReadScreen();
    hookGeneration++;
    hooking = 1;
    pthread_mutex_unlock(&lock);
    pthread_create(&hookThread, NULL, PollPointer, (void *)hookProc);
    pthread_detach(hookThread);
    return 1;
}

int UnhookWindowsHookEx(intptr_t hHook)
{
    int wasHooking = hooking;
    hooking = 0;
    if (wasHooking && !pthread_equal(pthread_self(), hookThread))
    {
        /* waits for a call in progress: the hook is not called once this returns */
        pthread_mutex_lock(&hookLock);
        pthread_mutex_unlock(&hookLock);
    }
    return wasHooking;
}

intptr_t CallNextHookEx(intptr_t hHook, int code, intptr_t wParam, intptr_t lParam)
{
    return 0;
}

/* Posts WM_HOTKEY to the window as Mono's WinForms takes a message posted from outside. */
static void PostHotKey(HotKey *key)
{
    XEvent event = { 0 };
    event.xclient.type = ClientMessage;
    event.xclient.window = key->hWnd;
    event.xclient.message_type = XInternAtom(X(), "_SWF_PostMessageAtom", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = key->hWnd;
    event.xclient.data.l[1] = 0x0312;
    event.xclient.data.l[2] = key->id;
    event.xclient.data.l[3] = key->modifiers | (key->vk << 16);
    XSendEvent(X(), key->hWnd, False, 0, &event);
    XFlush(X());
}

static void *ListenKeys(void *unused)
{
    XEvent event;
    for (;;)
    {
        pthread_mutex_lock(&lock);
        while (XPending(X()))
        {
            XNextEvent(X(), &event);
            for (int i = 0; event.type == KeyPress && i < hotKeyCount; i++)
            {
                if (hotKeys[i].code == event.xkey.keycode && hotKeys[i].modifiers == (event.xkey.state & (ShiftMask | ControlMask | Mod1Mask)))
                {
                    PostHotKey(&hotKeys[i]);
                }
            }
        }
        pthread_mutex_unlock(&lock);
        usleep(20000);
    }
    return NULL;
}

int RegisterHotKey(intptr_t hWnd, int id, unsigned modifiers, unsigned vk)
{
    pthread_t thread;
    KeySym sym = (vk >= 'A' && vk <= 'Z') ? XK_a + vk - 'A' : (vk >= '0' && vk <= '9') ? XK_0 + vk - '0' : (vk >= 0x70 && vk <= 0x87) ? XK_F1 + vk - 0x70 : NoSymbol;
    if (sym == NoSymbol || hotKeyCount == 16 || !X())
    {
        return 0;
    }
    pthread_mutex_lock(&lock);
    HotKey *key = &hotKeys[hotKeyCount++];
    key->hWnd = hWnd;
    key->id = id;
    key->vk = vk;
    key->modifiers = ((modifiers & 1) ? Mod1Mask : 0) | ((modifiers & 2) ? ControlMask : 0) | ((modifiers & 4) ? ShiftMask : 0);
    key->code = XKeysymToKeycode(X(), sym);
    XGrabKey(X(), key->code, key->modifiers, DefaultRootWindow(X()), True, GrabModeAsync, GrabModeAsync);
    XSync(X(), False);
    if (!listening)
    {
        listening = 1;
        pthread_create(&thread, NULL, ListenKeys, NULL);
        pthread_detach(thread);
    }
    pthread_mutex_unlock(&lock);
    return 1;
}

int UnregisterHotKey(intptr_t hWnd, int id)
{
    int found = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < hotKeyCount; i++)
    {
        if (hotKeys[i].hWnd == hWnd && hotKeys[i].id == id)
        {
            XUngrabKey(X(), hotKeys[i].code, hotKeys[i].modifiers, DefaultRootWindow(X()));
            XFlush(X());
            hotKeys[i--] = hotKeys[--hotKeyCount];
            found = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return found;
}

/* libgdiplus: a bitmap of this stand-in becomes a libgdiplus bitmap of its pixels; any other
   handle goes on to libgdiplus itself. */
int GdipCreateBitmapFromHBITMAP(void *hBitmap, void *hPalette, void **result)
{
    static void *gdiplus;
    if (!gdiplus)
    {
        gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW);
    }
    int (*fromScan0)(int, int, int, int, void *, void **) = dlsym(gdiplus, "GdipCreateBitmapFromScan0");
    int (*cloneImage)(void *, void **) = dlsym(gdiplus, "GdipCloneImage");
    int (*disposeImage)(void *) = dlsym(gdiplus, "GdipDisposeImage");
    int (*fromHBitmap)(void *, void *, void **) = dlsym(gdiplus, "GdipCreateBitmapFromHBITMAP");
    void *view;
    pthread_mutex_lock(&lock);
    Object *bitmap = Get((int)(intptr_t)hBitmap, BITMAP);
    int status = bitmap ? fromScan0(bitmap->width, bitmap->height, bitmap->width * 4, 0x00022009, bitmap->pixels, &view) : -1;
    if (status == 0)
    {
        status = cloneImage(view, result);                          /* PixelFormat32bppRGB */
        disposeImage(view);
    }
    pthread_mutex_unlock(&lock);
    return bitmap ? status : fromHBitmap(hBitmap, hPalette, result);
}
