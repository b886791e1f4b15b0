/*
 * Event data carrying a new client height, which handlers may also overwrite.
 */
using System;

namespace Solsaren.Jalvatra.Snapper.EventArgs
{
    public class ClientHeightChangedEventArgs : System.EventArgs
    {
        public ClientHeightChangedEventArgs(double height)
        {
            Height = height;
        }

        #region Properties

        public double Height { get; set; }

        #endregion
    }
}
