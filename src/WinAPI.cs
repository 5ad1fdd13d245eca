/*
 * Declares the user32 functions and constants used to embed the form in the preview window and
 * measure it, plus SystemParametersInfo with a single action for the desktop wallpaper.
 */
using System;
using System.Runtime.InteropServices;

namespace DraviLia
{
    public static class WinAPI
    {
        public enum SystemParametersInfoActions : uint
        {
            GetDeskWallpaper = 0x0073
        }

        /// <summary>
        /// GWL_STYLE selects the window style for GetWindowLong and SetWindowLong, and WS_CHILD is
        /// the style bit that makes a window a child.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int WS_CHILD = 0x40000000;

        /// <summary>
        /// Sequential layout keeps the fields in the order Windows fills them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        //Writes into the characters of pvParam, as Windows does
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool SystemParametersInfo(SystemParametersInfoActions uiAction, int uiParam, string pvParam, int fWinIni);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// A client rectangle's Left and Top are 0, so Right and Bottom give the width and height.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);
    }
}
