/* Stands in for the Windows user32.dll functions the add-in calls through DllImport
   (ActiveWin32Window: GetActiveWindow). Under Mono, Windows Forms windows are X11 windows, so the
   active window is the window that has the X input focus. libX11 is loaded at run time. */
#include <dlfcn.h>
#include <stddef.h>

typedef unsigned long Window;
typedef struct _XDisplay Display;

static Display *display;
static Display *(*open_display)(const char *);
static int (*get_input_focus)(Display *, Window *, int *);

void *GetActiveWindow(void)
{
    if (!display)
    {
        void *x11 = dlopen("libX11.so.6", RTLD_LAZY);
        if (!x11)
            return NULL;
        open_display = (Display *(*)(const char *))dlsym(x11, "XOpenDisplay");
        get_input_focus = (int (*)(Display *, Window *, int *))dlsym(x11, "XGetInputFocus");
        if (!open_display || !get_input_focus || !(display = open_display(NULL)))
            return NULL;
    }
    Window focus = 0;
    int revert;
    get_input_focus(display, &focus, &revert);
    return focus > 1 ? (void *)focus : NULL; /* None (0) and PointerRoot (1) are no window */
}
