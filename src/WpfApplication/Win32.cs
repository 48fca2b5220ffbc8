/*
 * Declares user32 calls to move a window and to map a client point to screen coordinates, plus a
 * sequentially laid out POINT that matches the native struct.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

static class Win32
{
    [DllImport("User32.dll")]
    internal static extern Boolean MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, Boolean bRepaint);

    [DllImport("user32.dll")]
    internal static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public POINT(Point pt)
        {
            // Convert.ToInt32 rounds half to even, so 10.5 becomes 10 and 11.5 becomes 12.
            this.X = Convert.ToInt32(pt.X);
            this.Y = Convert.ToInt32(pt.Y);
        }
    }
}
