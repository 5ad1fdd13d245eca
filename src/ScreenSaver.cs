/*
 * Reads the Windows screen saver switches to choose between running the saver and showing
 * settings, then sets up a given form either as a full-screen topmost window or as a child of the
 * preview window. ParseCommandLine must run before the constructor, because it fills the static
 * PreviewMode and PreviewWnd that the constructor reads. In full-screen mode, any key, any mouse
 * button or a mouse move of more than five pixels closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DraviLia
{
    //Starts a screen saver from the command line Windows gives it, and makes a form the saver's window
    public class ScreenSaver
    {
        public static bool PreviewMode;
        public static IWin32Window PreviewWnd;

        private Form m_form;
        private Point? m_mouse;

        public static void ParseCommandLine(string[] args, string name, Action showSaver, Action showSettings)
        {
            // With no arguments this defaults to settings; lowercasing makes /S and /s match.
            string mode = args.Length > 0 ? args[0].ToLowerInvariant() : "/c";
            // The handle may also come as a separate second argument, as in "/p 1234".
            string handle = args.Length > 1 ? args[1] : null;

            //The settings may come as /c:HWND
            int colon = mode.IndexOf(':');
            if (colon >= 0)
            {
                // For example, "/c:1234" leaves mode "/c" and handle "1234"; a colon handle
                // replaces any second argument.
                handle = mode.Substring(colon + 1);
                mode = mode.Substring(0, colon);
            }

            // long.Parse throws on a handle that is not a number; the handle is stored in every
            // mode, though the constructor reads it only in preview mode.
            if (handle != null)
                PreviewWnd = new WindowHandle(new IntPtr(long.Parse(handle)));

            switch (mode)
            {
                case "/s":
                    showSaver();
                    break;
                case "/p":
                    PreviewMode = true;
                    showSaver();
                    break;
                case "/c":
                    showSettings();
                    break;
                default:
                    // Reached only when at least one argument exists, because an empty command
                    // line yields "/c", so args[0] is safe here.
                    MessageBox.Show("Unknown command line switch: " + args[0], name);
                    break;
            }
        }

        public ScreenSaver(Form form)
        {
            m_form = form;
            form.FormBorderStyle = FormBorderStyle.None;
            form.StartPosition = FormStartPosition.Manual;

            if (PreviewMode)
            {
                //Live inside the preview window; Windows ends us when it destroys that window
                WinAPI.SetParent(form.Handle, PreviewWnd.Handle);
                // ORs WS_CHILD into the existing style so that the other style bits are kept.
                WinAPI.SetWindowLong(form.Handle, WinAPI.GWL_STYLE, WinAPI.GetWindowLong(form.Handle, WinAPI.GWL_STYLE) | WinAPI.WS_CHILD);

                WinAPI.RECT rect;
                WinAPI.GetClientRect(PreviewWnd.Handle, out rect);
                // Places the form at (0, 0), since a child's coordinates are relative to its
                // parent's client area.
                form.Bounds = new Rectangle(0, 0, rect.Right - rect.Left, rect.Bottom - rect.Top);
            }
            else
            {
                // The union grows to cover every monitor; for example, two 1920x1080 screens side
                // by side give 3840x1080.
                Rectangle bounds = default(Rectangle);
                foreach (Screen s in Screen.AllScreens)
                    bounds = Rectangle.Union(bounds, s.Bounds);

                form.Bounds = bounds;
                form.TopMost = true;
                Cursor.Hide();

                form.KeyDown += delegate { m_form.Close(); };
                form.MouseDown += delegate { m_form.Close(); };
                form.MouseMove += Form_MouseMove;
            }
        }

        /// <summary>
        /// The baseline stays at the first position, so small drifts add up. From (100, 100), a
        /// move to (104, 103) is ignored, but a later one to (106, 100) closes the form.
        /// </summary>
        private void Form_MouseMove(object sender, MouseEventArgs e)
        {
            //Only a real move ends the saver, not the first event or a jitter
            if (m_mouse == null)
                m_mouse = e.Location;
            else if (Math.Abs(e.X - m_mouse.Value.X) > 5 || Math.Abs(e.Y - m_mouse.Value.Y) > 5)
                m_form.Close();
        }

        /// <summary>
        /// Wraps a raw window handle so it can be used where an IWin32Window is expected.
        /// </summary>
        private class WindowHandle : IWin32Window
        {
            private IntPtr m_handle;

            public WindowHandle(IntPtr handle)
            {
                m_handle = handle;
            }

            public IntPtr Handle
            {
                get { return m_handle; }
            }
        }
    }
}
