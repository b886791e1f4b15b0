/*
 * Plain storage behind the WaitTime view model, which wraps it and raises change notifications for
 * it.
 */
using System.Windows;

namespace Solsaren.Jalvatra.Client.GUI.Components.Model
{
    public class WaitTimeModel
    {
        public string Label { get; set; }
        public int Value { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public Visibility LineVisibility { get; set; }
    }
}
