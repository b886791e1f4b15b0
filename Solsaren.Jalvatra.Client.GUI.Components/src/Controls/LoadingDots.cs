using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// Declares no properties or template parts, so its look comes entirely from its style.
    /// </summary>
    public class LoadingDots : Control
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadingDots"/> class.
        /// </summary>
        public LoadingDots()
        {

        }
        #endregion Construction
    }
}
