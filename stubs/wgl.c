/* Stand-in for the Windows OpenGL calls (GetDC, ChoosePixelFormat, SetPixelFormat,
 * wglCreateContext, wglMakeCurrent, wglDeleteContext, SwapBuffers) on GLX with Mesa.
 * GetDC makes a child X window of the control's window with a double-buffered RGBA visual
 * with depth; the "device context" is that child. It selects no events, so the mouse still
 * reaches the control. wglMakeCurrent sizes the child to its parent. The child's exposures
 * are sent on to the control's window, so that uncovering the view repaints it (Paint, Draw)
 * as it does when GL draws into the control itself. */
#include <stdlib.h>
#include <pthread.h>
#include <X11/Xlib.h>
#include <GL/glx.h>

typedef struct { Window win, parent; XVisualInfo *vi; } DC;

static Display *dpy;

static Display *display(void)
{
    if (!dpy) {
        XInitThreads();
        dpy = XOpenDisplay(NULL);
    }
    return dpy;
}

static void *forward_exposes(void *arg)
{
    DC *dc = arg;
    Display *d = XOpenDisplay(NULL);
    XEvent ev;
    if (!d)
        return NULL;
    XSelectInput(d, dc->win, ExposureMask);
    for (;;) {
        XNextEvent(d, &ev);
        if (ev.type == Expose) {
            ev.xexpose.window = dc->parent;
            XSendEvent(d, dc->parent, False, ExposureMask, &ev);
            XFlush(d);
        }
    }
    return NULL;
}

void *GetDC(void *hwnd)
{
    pthread_t thread;
    static int attrs[] = { GLX_RGBA, GLX_DOUBLEBUFFER, GLX_RED_SIZE, 1, GLX_GREEN_SIZE, 1,
                           GLX_BLUE_SIZE, 1, GLX_DEPTH_SIZE, 16, None };
    Display *d = display();
    XWindowAttributes pa;
    XSetWindowAttributes wa;
    DC *dc;
    XVisualInfo *vi;
    if (!d || !hwnd || !XGetWindowAttributes(d, (Window)hwnd, &pa))
        return NULL;
    vi = glXChooseVisual(d, DefaultScreen(d), attrs);
    if (!vi)
        return NULL;
    dc = calloc(1, sizeof(DC));
    dc->vi = vi;
    dc->parent = (Window)hwnd;
    wa.colormap = XCreateColormap(d, RootWindow(d, vi->screen), vi->visual, AllocNone);
    wa.border_pixel = 0;
    wa.event_mask = 0;
    dc->win = XCreateWindow(d, dc->parent, 0, 0, pa.width > 0 ? pa.width : 1, pa.height > 0 ? pa.height : 1,
                            0, vi->depth, InputOutput, vi->visual, CWColormap | CWBorderPixel | CWEventMask, &wa);
    XMapWindow(d, dc->win);
    XSync(d, False);
    if (pthread_create(&thread, NULL, forward_exposes, dc) == 0)
        pthread_detach(thread);
    return dc;
}

int ChoosePixelFormat(DC *dc, void *pfd)
{
    return dc ? 1 : 0;
}

int SetPixelFormat(DC *dc, int format, void *pfd)
{
    return dc ? 1 : 0;
}

void *wglCreateContext(DC *dc)
{
    if (!dc)
        return NULL;
    return glXCreateContext(dpy, dc->vi, NULL, True);
}

int wglMakeCurrent(DC *dc, GLXContext ctx)
{
    XWindowAttributes pa;
    if (!dc || !ctx)
        return dpy ? glXMakeCurrent(dpy, None, NULL) : 1;
    if (XGetWindowAttributes(dpy, dc->parent, &pa) && pa.width > 0 && pa.height > 0)
        XResizeWindow(dpy, dc->win, pa.width, pa.height);
    return glXMakeCurrent(dpy, dc->win, ctx);
}

int wglDeleteContext(GLXContext ctx)
{
    if (ctx)
        glXDestroyContext(dpy, ctx);
    return 1;
}

int SwapBuffers(DC *dc)
{
    if (!dc)
        return 0;
    glXSwapBuffers(dpy, dc->win);
    XSync(dpy, False);
    return 1;
}
