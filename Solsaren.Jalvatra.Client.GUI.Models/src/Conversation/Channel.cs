using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.GUI.Models.Conversation
{
    /// <summary>
    /// Base of the channel models of an audio/video modality; the modality raises their change
    /// notices.
    /// </summary>
    public class Channel : NotifyPropertyChangedBase
    {
    }
}
