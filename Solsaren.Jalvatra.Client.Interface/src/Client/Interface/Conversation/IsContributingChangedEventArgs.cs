using System;

namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    /// <summary>
    /// Raised when a channel of an audio/video modality starts or stops contributing; the
    /// listeners re-read the channels.
    /// </summary>
    public class IsContributingChangedEventArgs : EventArgs
    {
    }
}
