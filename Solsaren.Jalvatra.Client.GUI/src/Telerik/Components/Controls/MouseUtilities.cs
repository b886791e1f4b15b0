/*
 * Returns the cursor position relative to a WPF visual. It reads the screen position through
 * Win32, converts it to client coordinates of the hosting window, and subtracts the visual's
 * offset from that window's root.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;

using Point = System.Windows.Point;

namespace Solsaren.Jalvatra.Client.GUI.Telerik.Components.Controls
{
  public class MouseUtilities
  {
    [StructLayout(LayoutKind.Sequential)]
    private struct Win32Point
    {
      public int X;
      public int Y;
    };

    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(ref Win32Point pt);

    [DllImport("user32.dll")]
    private static extern bool ScreenToClient(
            IntPtr hwnd,
            ref Win32Point pt);

    public static Point GetMousePosition(Visual relativeTo)
    {
      var mouse = new Win32Point();
      GetCursorPos(ref mouse);

      var presentationSource =
          (HwndSource)PresentationSource.FromVisual(relativeTo);
      ScreenToClient(
              presentationSource.Handle, ref mouse);
      // Example: a cursor at client point (300, 200) over a visual whose top-left sits at (50, 20)
      // in the root gives (250, 180).
      var offset = relativeTo.TransformToAncestor(
              presentationSource.RootVisual).Transform(new Point(0, 0));

      return new Point(
              mouse.X - offset.X,
              mouse.Y - offset.Y);
    }
  }
}
