/*
 * Declares the user32 calls the form uses to let a left-button drag move its borderless window.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadeNia
{
    public static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
    }
}
