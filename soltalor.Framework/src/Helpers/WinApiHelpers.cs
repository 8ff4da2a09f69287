/*
 * Shows or hides a top-level window found by its exact title, through user32 FindWindow and
 * ShowWindow. A null class name matches any window class.
 */
using System;
using System.Runtime.InteropServices;

namespace soltalor.Framework.Helpers {
    public class WinApiHelpers {
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);


        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static void SetConsoleWindowVisibility(bool visible,string title) {
            IntPtr hWnd = FindWindow(null, title);
            // When no window has that title, FindWindow returns zero and nothing happens.
            if (hWnd != IntPtr.Zero) {
                if (!visible)
                    ShowWindow(hWnd, 0); // 0 = SW_HIDE
                else
                    ShowWindow(hWnd, 1); // 1 = SW_SHOWNORMAL       
            }

        }
    }
}
