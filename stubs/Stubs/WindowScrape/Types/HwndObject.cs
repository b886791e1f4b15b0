// Stand-in for WindowScrape (WindowScrape.Types.HwndObject), which no package source here serves: the window calls
// ClientIntegrationHelper makes. They go to user32 on Windows; elsewhere there are no windows to find.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WindowScrape.Types
{
    /// <summary>
    /// A top-level window, known by its handle, and the calls that find and read windows.
    /// </summary>
    public class HwndObject
    {
        private readonly IntPtr _hwnd;

        /// <summary>
        /// Called for each top-level window; returning false stops the enumeration.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, int lParam);

        public HwndObject(IntPtr hwnd)
        {
            _hwnd = hwnd;
        }

        /// <summary>
        /// The window's handle.
        /// </summary>
        public IntPtr Hwnd => _hwnd;

        /// <summary>
        /// The desktop shell's window; zero where there is none.
        /// </summary>
        public static IntPtr GetShellWindow()
        {
            return OperatingSystem.IsWindows() ? NativeMethods.GetShellWindow() : IntPtr.Zero;
        }

        /// <summary>
        /// Calls <paramref name="enumFunc"/> for every top-level window until it returns false.
        /// Where there are no windows it is never called, and the enumeration has succeeded.
        /// </summary>
        public static bool EnumWindows(EnumWindowsProc enumFunc, int lParam)
        {
            if (!OperatingSystem.IsWindows())
            {
                return true;
            }

            NativeMethods.EnumWindowsProc nativeProc = (hWnd, nativeLParam) => enumFunc(hWnd, (int)nativeLParam);
            var result = NativeMethods.EnumWindows(nativeProc, new IntPtr(lParam));
            GC.KeepAlive(nativeProc);

            return result;
        }

        public static bool IsWindowVisible(IntPtr hWnd)
        {
            return OperatingSystem.IsWindows() && NativeMethods.IsWindowVisible(hWnd);
        }

        /// <summary>
        /// The number of characters of the window's title; 0 for none.
        /// </summary>
        public static int GetHwndTitleLength(IntPtr hWnd)
        {
            return OperatingSystem.IsWindows() ? NativeMethods.GetWindowTextLength(hWnd) : 0;
        }

        /// <summary>
        /// The id of the thread that made the window, and in <paramref name="processId"/> its
        /// process; 0 for a window that does not exist.
        /// </summary>
        public static uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId)
        {
            if (!OperatingSystem.IsWindows())
            {
                processId = 0;
                return 0;
            }

            return NativeMethods.GetWindowThreadProcessId(hWnd, out processId);
        }

        /// <summary>
        /// Copies at most <paramref name="maxCount"/> - 1 characters of the window's title into
        /// <paramref name="text"/> and returns how many were copied.
        /// </summary>
        public static int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount)
        {
            return OperatingSystem.IsWindows() ? NativeMethods.GetWindowText(hWnd, text, maxCount) : 0;
        }

        private static class NativeMethods
        {
            internal delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

            [DllImport("user32.dll")]
            internal static extern IntPtr GetShellWindow();

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool EnumWindows(EnumWindowsProc enumFunc, IntPtr lParam);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool IsWindowVisible(IntPtr hWnd);

            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int GetWindowTextLength(IntPtr hWnd);

            [DllImport("user32.dll")]
            internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);
        }
    }
}
