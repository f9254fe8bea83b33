/*
 * Window-procedure hook that makes a maximized window fill the working area of its monitor rather
 * than the whole screen. On WM_GETMINMAXINFO it reads the MINMAXINFO the system passes in lParam,
 * overwrites the maximized size and position, writes it back and marks the message handled; other
 * messages pass through untouched.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Solredex.CC.WindowHelper
{
    /// <summary>
    ///     窗口消息处理
    /// </summary>
    public static class Win32
    {
        #region Variable member

        /// <summary>
        ///     窗口最大化尺寸的消息
        /// </summary>
        private const int WM_GETMINMAXINFO = 0x0024;

        /// <summary>
        /// Sequential layout mirrors the native POINT and MINMAXINFO structures so Marshal can copy
        /// them in and out.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        #endregion

        #region Method

        /// <summary>
        ///     无边框窗口最大化时只占满屏幕工作区，不盖住任务栏
        /// </summary>
        public static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                Screen screen = Screen.FromHandle(hwnd);
                var info = (MINMAXINFO) Marshal.PtrToStructure(lParam, typeof (MINMAXINFO));
                // Maximized position is relative to the monitor: a 40-pixel taskbar on the left of
                // a 1920x1080 screen gives X 40 and width 1880.
                info.ptMaxPosition.X = screen.WorkingArea.Left - screen.Bounds.Left;
                info.ptMaxPosition.Y = screen.WorkingArea.Top - screen.Bounds.Top;
                info.ptMaxSize.X = screen.WorkingArea.Width;
                info.ptMaxSize.Y = screen.WorkingArea.Height;
                Marshal.StructureToPtr(info, lParam, true);
                handled = true;
            }
            return IntPtr.Zero;
        }

        #endregion
    }
}
