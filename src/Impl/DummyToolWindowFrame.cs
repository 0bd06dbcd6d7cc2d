/*
 * A tool-window frame made from a plain WinForms Form. The base class's current control, title,
 * Visible and Active properties are kept in step with the form through subscriptions bound to the
 * lifetime. The form shows the current control, takes the title as its caption and reports its own
 * visibility and focus back. When the user closes it, it hides instead. Close hides it too, so
 * Show can bring the same form back until the lifetime ends and disposes it.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.UI.Application;
using JetBrains.UI.CrossFramework;
using JetBrains.Application.UI.ToolWindowManagement;

namespace JetBrains.dotTrace.Impl
{
    class DummyToolWindowFrame : TopLevelToolWindowFrameBase
    {
        private readonly Form myWindow;

        public DummyToolWindowFrame(Lifetime lifetime, IShellLocks locks, ToolWindowDescriptor toolWindowDescriptor)
            : base(lifetime, locks)
        {
            // Descriptor sizes of zero or less fall back to 500 by 400. For example, InitialWidth
            // 0 with InitialHeight 300 gives a 500 by 300 form.
            myWindow = new Form
                           {
                               Width = toolWindowDescriptor.InitialWidth > 0 ? toolWindowDescriptor.InitialWidth : 500,
                               Height = toolWindowDescriptor.InitialHeight > 0 ? toolWindowDescriptor.InitialHeight : 400
                           };
            // The form belongs to this frame and is disposed when the lifetime terminates, not
            // when it is closed or hidden.
            lifetime.AddAction(myWindow.Dispose);

            // The form holds at most one control: each change clears it, and a non-null new
            // control is then added, so a null value leaves the form empty.
            myCurrentControl.Change.Advise(lifetime,
                                           (args) =>
                                               {
                                                   if (args.GetNewOrNull() == null)
                                                   {
                                                       myWindow.Controls.Clear();
                                                       return;
                                                   }
                                                   myWindow.Controls.Clear();
                                                   myWindow.Controls.Add(args.GetNewOrNull());
                                               });

            // Closed by the user, the window hides, to show again.
            myWindow.FormClosing += (sender, args) =>
                                        {
                                            // Only a close by the user is cancelled and turned
                                            // into a hide; any other close reason lets the form
                                            // close as usual.
                                            if (args.CloseReason != CloseReason.UserClosing) return;
                                            args.Cancel = true;
                                            myWindow.Hide();
                                        };

            // A null title becomes an empty caption, because Form.Text is set to string.Empty
            // rather than null.
            myTitle.Change.Advise_HasNew(lifetime, (args) => myWindow.Text = args.New ?? string.Empty);

            EventHandler onVisibleChange = delegate
                                               {
                                                   Visible.Value = myWindow.Visible;
                                               };
            // Runs the handler once by hand, so Visible matches the form before any VisibleChanged
            // event arrives.
            onVisibleChange(null, new EventArgs());

            // The bracket subscribes now and unsubscribes when the lifetime ends, so the handler
            // does not outlive the frame.
            lifetime.AddBracket(
                () => myWindow.VisibleChanged += onVisibleChange,
                () => myWindow.VisibleChanged -= onVisibleChange);

            // One handler serves both GotFocus and LostFocus; it reads the form's Focused state
            // instead of assuming which event fired.
            EventHandler onFocusChange = delegate
                                             {
                                                 Active.Value = myWindow.Focused;
                                             };

            lifetime.AddBracket(
                () => myWindow.GotFocus += onFocusChange,
                () => myWindow.GotFocus -= onFocusChange);

            lifetime.AddBracket(
                () => myWindow.LostFocus += onFocusChange,
                () => myWindow.LostFocus -= onFocusChange);
        }

        /// <summary>
        /// With activate false the form is shown without calling Focus.
        /// </summary>
        public override void Show(bool activate = true)
        {
            myWindow.Show();
            if (activate)
            {
                myWindow.Focus();
            }
        }

        /// <summary>
        /// Hides rather than disposes, so the form and its control survive for a later Show.
        /// </summary>
        public override void Close()
        {
            myWindow.Hide();
        }

        public override void DumpState(IndentedTextWriter tw)
        {
            base.DumpState(tw);
            // Adds the form's own focus and visibility after the base state, for diagnostics.
            tw.WriteLine("DummyToolWindow::IsFocused: {0}", myWindow.Focused);
            tw.WriteLine("DummyToolWindow::IsVisible {0}", myWindow.Visible);
        }
    }
}
