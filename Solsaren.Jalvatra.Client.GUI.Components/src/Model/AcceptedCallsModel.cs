/*
 * A plain property bag for one call-statistics display, holding visual settings, call counts and
 * two title and value detail pairs.
 */
using System.Windows.Media;

namespace Solsaren.Jalvatra.Client.GUI.Components.Model
{
    public class AcceptedCallsModel
    {
        public string Text { get; set; }
        public Brush Color { get; set; }
        public ImageSource ImageSource { get; set; }
        public double EndArc { get; set; }
        public string FontSize { get; set; }
        /// <summary>
        /// The three counts are independent; nothing here checks that they add up to the total.
        /// </summary>
        public int TotalCalls { get; set; }
        public int AcceptedCalls { get; set; }
        public int HungupCalls { get; set; }
        public string StatsName { get; set; }
        public string Detail1Title { get; set; }
        public string Detail1Value { get; set; }
        public string Detail2Title { get; set; }
        public string Detail2Value { get; set; }
    }
}
