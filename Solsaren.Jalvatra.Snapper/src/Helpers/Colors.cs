/*
 * Supplies the brushes for contact status colours (available, busy, away, offline and default).
 * Each status has a base brush plus V8 and FullColorV8 variants. The four base brushes are looked
 * up through ResourceService by key, with a fixed RGB colour passed as the fallback. The V8
 * variants are parsed from hex strings with BrushConverter. Every property is a getter expression,
 * so each read builds or fetches the brush again rather than caching one.
 */
using System.Windows.Media;
using Solsaren.Jalvatra.Client.GUI.Components;

namespace Solsaren.Jalvatra.Snapper.Helpers
{
    public static class Colors
    {
        /// <summary>
        /// Passes the resource key together with the fallback colour. Changing the key changes
        /// which resource entry can override this colour.
        /// </summary>
        public static SolidColorBrush Available =>
            ResourceService.GetResource("ContactAvailableColor", Color.FromRgb(0x8E, 0xC0, 0x45));
        
        /// <summary>
        /// A new brush is parsed on every read.
        /// </summary>
        public static SolidColorBrush AvailableV8 =>
            (SolidColorBrush)new BrushConverter().ConvertFromString("#B9EDDD");
        
        public static SolidColorBrush AvailableFullColorV8 =>
            (SolidColorBrush)new BrushConverter().ConvertFromString("#00D090");
        
        public static SolidColorBrush Busy =>
            ResourceService.GetResource("ContactBusyColor", Color.FromRgb(0xE9, 0x59, 0x2A));
        
        public static SolidColorBrush BusyV8 =>
            (SolidColorBrush)new BrushConverter().ConvertFromString("#F7C6C7");
        
        public static SolidColorBrush BusyFullColorV8 =>
            (SolidColorBrush)new BrushConverter().ConvertFromString("#F73738");
        
        public static SolidColorBrush Away =>
            ResourceService.GetResource("ContactAwayColor", Color.FromRgb(0xF8, 0xBA, 0x1A));
        
        public static SolidColorBrush AwayV8 =>
            (SolidColorBrush)new BrushConverter().ConvertFromString("#F7E7BF");
        
        public static SolidColorBrush AwayFullColorV8 =>
            (SolidColorBrush)new BrushConverter().ConvertFromString("#F5B818");
        
        public static SolidColorBrush Offline =>
            ResourceService.GetResource("ContactOfflineColor", Color.FromRgb(0xBC, 0xD1, 0xDA));
        
        public static SolidColorBrush OfflineV8 =>
            (SolidColorBrush)new BrushConverter().ConvertFromString("#E8EEF0");
        
        public static SolidColorBrush OfflineFullColorV8 =>
            (SolidColorBrush)new BrushConverter().ConvertFromString("#C2D1DA");
        
        /// <summary>
        /// Unlike the other base colours, Default has no resource key and is always this fixed
        /// colour in a new brush.
        /// </summary>
        public static SolidColorBrush Default => new(Color.FromRgb(0x26, 0x74, 0xB8));
        
        public static SolidColorBrush DefaultV8 =>
            (SolidColorBrush)new BrushConverter().ConvertFromString("#B9CFEC");
        
        public static SolidColorBrush DefaultFullColorV8 =>
            (SolidColorBrush)new BrushConverter().ConvertFromString("#0058CC");
    }
}
