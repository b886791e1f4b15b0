/*
 * Renders a round status marker image: the WPF brush's colour is copied channel by channel into a
 * GDI+ brush, which fills an anti-aliased circle on a small transparent bitmap.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Media;

namespace Solsaren.Jalvatra.Snapper.Service.IconService
{
    internal static class TrayIconBuilder
    {
        internal static Image DrawStatusEllipse(SolidColorBrush status)
        {
            var rectangle = new Rectangle(2, 2, 26, 26);
            // The bitmap is 30 by 30 pixels. The 26-pixel circle starts at offset 2, which leaves
            // a 2-pixel margin on every side for the smoothed edge and the 1.75-pixel outline.
            var bitmap = new Bitmap(rectangle.Width + 4, rectangle.Height + 4);
            var brush = new SolidBrush(
                System.Drawing.Color.FromArgb(status.Color.A, status.Color.R, status.Color.G, status.Color.B));

            using (Graphics graph = Graphics.FromImage(bitmap))
            {
                graph.SmoothingMode = SmoothingMode.AntiAlias;
                graph.FillEllipse(brush, rectangle);

                using (var penBlack = new System.Drawing.Pen(System.Drawing.Color.Empty, 1.75f))
                {
                    graph.DrawEllipse(penBlack, rectangle);
                }
            }

            // The caller owns the returned bitmap.
            return bitmap;
        }
    }
}
