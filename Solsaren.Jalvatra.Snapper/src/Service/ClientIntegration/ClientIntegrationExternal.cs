using System;
using System.Runtime.InteropServices;

namespace Solsaren.Jalvatra.Snapper.Service.ClientIntegration;

/// <summary>
/// The user32 calls the client integration makes on the client's windows. They reach user32 only
/// on Windows; elsewhere there are no windows, so every call answers as for a window that does not
/// exist (zero, false or an empty rectangle).
/// </summary>
internal static class ClientIntegrationExternal
{
    private const int _GWL_STYLE = -16;
    private const int _WS_MAXIMIZEBOX = 0x00010000;

    /// <summary>
    /// A window's position and size on the screen, in pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    internal static IntPtr GetParent(IntPtr hWnd)
    {
        return OperatingSystem.IsWindows() ? NativeMethods.GetParent(hWnd) : IntPtr.Zero;
    }

    /// <summary>
    /// The id of the thread that made the window, and in <paramref name="processId"/> its process.
    /// </summary>
    internal static uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId)
    {
        if (!OperatingSystem.IsWindows())
        {
            processId = 0;
            return 0;
        }

        return NativeMethods.GetWindowThreadProcessId(hWnd, out processId);
    }

    /// <summary>
    /// Whether the handle still names a window; false once its program has closed it.
    /// </summary>
    internal static bool IsWindow(IntPtr hWnd)
    {
        return OperatingSystem.IsWindows() && NativeMethods.IsWindow(hWnd);
    }

    internal static bool IsIconic(IntPtr hWnd)
    {
        return OperatingSystem.IsWindows() && NativeMethods.IsIconic(hWnd);
    }

    internal static bool GetWindowRect(IntPtr hWnd, out Rect rect)
    {
        if (!OperatingSystem.IsWindows())
        {
            rect = default;
            return false;
        }

        return NativeMethods.GetWindowRect(hWnd, out rect);
    }

    /// <summary>
    /// Takes the maximize box away from the window, so neither its button nor a double click on
    /// its caption can maximize it.
    /// </summary>
    internal static void RemoveMaximizeBox(IntPtr hWnd)
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        var style = NativeMethods.GetWindowLong(hWnd, _GWL_STYLE);
        NativeMethods.SetWindowLong(hWnd, _GWL_STYLE, style & ~_WS_MAXIMIZEBOX);
    }

    private static class NativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetWindowRect(IntPtr hWnd, out Rect rect);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
        internal static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        internal static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);
    }
}
