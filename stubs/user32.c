/* Stand-in for Windows' user32.dll, which is not here: only the calls that DraviLia.WinAPI declares,
   done under X11. Mono loads it for DllImport("user32.dll") when this folder is on LD_LIBRARY_PATH.
   Under Mono a control's handle is its X window, and a form's handle sits inside its own top-level window.
   Build: gcc -shared -fPIC -o stubs/libuser32.so stubs/user32.c -lX11 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>

typedef unsigned long HWND;
typedef struct { int left, top, right, bottom; } RECT;

#define SPI_GETDESKWALLPAPER 0x0073

static Display *display(void)
{
    static Display *dpy;
    if (!dpy)
        dpy = XOpenDisplay(NULL);
    return dpy;
}

/* Moves the form's top-level window (the parent of its handle) into the new parent at 0,0 */
HWND SetParent(HWND child, HWND parent)
{
    Window root, top, *children;
    unsigned int count;
    if (!XQueryTree(display(), child, &root, &top, &children, &count))
        return 0;
    if (children)
        XFree(children);
    XReparentWindow(display(), top, parent, 0, 0);
    XSync(display(), False);
    return root;
}

int GetClientRect(HWND window, RECT *rect)
{
    XWindowAttributes attributes;
    if (!XGetWindowAttributes(display(), window, &attributes))
        return 0;
    rect->left = rect->top = 0;
    rect->right = attributes.width;
    rect->bottom = attributes.height;
    return 1;
}

/* X has no window styles: the style is kept in a property of the window */
static Atom style_atom(void)
{
    return XInternAtom(display(), "USER32_STYLE", False);
}

int GetWindowLongW(HWND window, int index)
{
    Atom type;
    int format, value = 0;
    unsigned long count, after;
    unsigned char *data = NULL;
    if (XGetWindowProperty(display(), window, style_atom(), 0, 1, False, XA_CARDINAL,
                           &type, &format, &count, &after, &data) == Success && count == 1)
        value = (int)*(long *)data;
    if (data)
        XFree(data);
    return value;
}

int SetWindowLongW(HWND window, int index, int value)
{
    int old = GetWindowLongW(window, index);
    long stored = value;
    XChangeProperty(display(), window, style_atom(), XA_CARDINAL, 32, PropModeReplace, (unsigned char *)&stored, 1);
    XSync(display(), False);
    return old;
}

/* Windows keeps the wallpaper's path in the Wallpaper value under HKCU\Control Panel\Desktop; so does
   Mono's registry, in $HOME/.mono/registry. The path is written as UTF-16 into the caller's buffer. */
int SystemParametersInfoW(unsigned int action, unsigned int size, unsigned short *buffer, unsigned int winIni)
{
    char file[4096], xml[65536], *start, *end;
    size_t length = 0, i = 0, n = 0;
    FILE *f;

    if (action != SPI_GETDESKWALLPAPER || size == 0)
        return 0;
    buffer[0] = 0;

    snprintf(file, sizeof file, "%s/.mono/registry/CurrentUser/control panel/desktop/values.xml", getenv("HOME"));
    if ((f = fopen(file, "r")) != NULL) {
        length = fread(xml, 1, sizeof xml - 1, f);
        fclose(f);
    }
    xml[length] = 0;

    if (!(start = strstr(xml, "name=\"Wallpaper\"")) || !(start = strchr(start, '>')) || !(end = strchr(++start, '<')))
        return 1;

    while (start + i < end && n + 1 < size) {
        unsigned char c = start[i];
        if (c == '&') {
            static const char *names[] = { "&amp;", "&lt;", "&gt;", "&quot;", "&apos;" }, chars[] = "&<>\"'";
            int k;
            for (k = 0; k < 5 && strncmp(start + i, names[k], strlen(names[k])); k++)
                ;
            buffer[n++] = k < 5 ? chars[k] : '&';
            i += k < 5 ? strlen(names[k]) : 1;
        } else if (c < 0x80) {
            buffer[n++] = c;
            i++;
        } else if (c < 0xE0) {
            buffer[n++] = (c & 0x1F) << 6 | (start[i + 1] & 0x3F);
            i += 2;
        } else {
            buffer[n++] = (c & 0x0F) << 12 | (start[i + 1] & 0x3F) << 6 | (start[i + 2] & 0x3F);
            i += 3;
        }
    }
    buffer[n] = 0;
    return 1;
}
