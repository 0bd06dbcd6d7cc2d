// Stand-in for the Win32 interop library (JetBrains.Interop.WinApi): the window messages the program sends,
// delivered to the Windows Forms window that owns the handle.
using System;
using System.Linq;
using System.Windows.Forms;

namespace JetBrains.Interop.WinApi
{
  public enum WindowsMessages : uint
  {
    WM_CLOSE = 0x0010,
    WM_KEYDOWN = 0x0100, WM_KEYUP = 0x0101, WM_CHAR = 0x0102,
    WM_SYSKEYDOWN = 0x0104, WM_SYSKEYUP = 0x0105, WM_SYSCHAR = 0x0106, WM_SYSDEADCHAR = 0x0107,
    WM_LBUTTONDOWN = 0x0201, WM_RBUTTONDOWN = 0x0204, WM_MBUTTONDOWN = 0x0207, WM_XBUTTONDOWN = 0x020B,
  }
}

namespace JetBrains.Interop.WinApi.User32Dll
{
  public static class User32Dll
  {
    public static class Helpers
    {
      /// <summary>Queues the message to the window's control; WM_CLOSE closes a form whatever dialog is up, as Windows closes a
      /// window with the dialogs it owns. Mono's form ignores a close while a dialog is up, and one from inside a dialog's message
      /// loop leaves the main loop running: so the dialogs close first, and the form once their loops have ended (a timer's tick
      /// ends a dialog's loop, where queued calls do not).</summary>
      public static bool PostMessage(IntPtr hwnd, WindowsMessages message, IntPtr wParam, IntPtr lParam)
      {
        var control = Control.FromHandle(hwnd);
        if (control == null) return false;
        control.BeginInvoke((MethodInvoker) (() =>
        {
          var form = control as Form;
          if (message != WindowsMessages.WM_CLOSE || form == null) return;
          var dialogs = System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f != form && f.Modal).ToList();
          dialogs.ForEach(dialog => dialog.Close());
          if (dialogs.Count == 0)
          {
            form.Close();
            return;
          }
          var retry = new Timer {Interval = 50, Enabled = true};
          retry.Tick += (sender, e) => { retry.Dispose(); PostMessage(hwnd, message, wParam, lParam); };
        }));
        return true;
      }

      /// <summary>Delivers the message to the window procedure of the control that owns the handle, at once.</summary>
      public static IntPtr SendMessageW(IntPtr hwnd, WindowsMessages message, IntPtr wParam, IntPtr lParam)
      {
        var control = Control.FromHandle(hwnd);
        if (control == null) return IntPtr.Zero;
        var args = new object[] {Message.Create(hwnd, (int) message, wParam, lParam)};
        typeof(Control).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control, args);
        return ((Message) args[0]).Result;
      }
    }
  }
}
