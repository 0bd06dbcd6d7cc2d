using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Tests.Viewer
{
  /// <summary>Presses keys and mouse buttons on the X display the tests run on (the XTest extension), as a user would:
  /// the viewer gets them back as key and mouse messages through its message loop.</summary>
  internal static class XInput
  {
    /// <summary>Moves the pointer over the window (the display gives the keyboard to the window under it), presses the keys
    /// (X keysym names such as "Control_L", "o", "Escape") in order, releases them in reverse, and pumps messages a while.</summary>
    public static void Press(Control window, params string[] keys)
    {
      Post(window, keys);
      Pump();
    }

    /// <summary>Presses the keys and leaves them to the message loop (which a key that closes the window must end).</summary>
    public static void Post(Control window, params string[] keys)
    {
      Send(window, display =>
      {
        foreach (var key in keys) XTestFakeKeyEvent(display, Code(display, key), true, IntPtr.Zero);
        for (int i = keys.Length - 1; i >= 0; i--) XTestFakeKeyEvent(display, Code(display, keys[i]), false, IntPtr.Zero);
      });
    }

    /// <summary>Clicks the mouse button (1 left, 2 middle, 3 right) over the window.</summary>
    public static void Click(Control window, uint button)
    {
      Send(window, display =>
      {
        XTestFakeButtonEvent(display, button, true, IntPtr.Zero);
        XTestFakeButtonEvent(display, button, false, IntPtr.Zero);
      });
      Pump();
    }

    private static void Send(Control window, Action<IntPtr> events)
    {
      var display = XOpenDisplay(IntPtr.Zero);
      if (display == IntPtr.Zero) throw new InvalidOperationException("No X display");
      var point = window.PointToScreen(new Point(window.Width / 2, window.Height / 2));
      XTestFakeMotionEvent(display, -1, point.X, point.Y, IntPtr.Zero);
      events(display);
      XFlush(display);
      XCloseDisplay(display);
    }

    private static void Pump()
    {
      var end = DateTime.Now.AddMilliseconds(400);
      while (DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
    }

    private static uint Code(IntPtr display, string key) { return XKeysymToKeycode(display, XStringToKeysym(key)); }

    [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
    [DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);
    [DllImport("libX11.so.6")] private static extern IntPtr XStringToKeysym(string name);
    [DllImport("libX11.so.6")] private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
    [DllImport("libXtst.so.6")] private static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, IntPtr delay);
    [DllImport("libXtst.so.6")] private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool down, IntPtr delay);
    [DllImport("libXtst.so.6")] private static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool down, IntPtr delay);
  }
}
