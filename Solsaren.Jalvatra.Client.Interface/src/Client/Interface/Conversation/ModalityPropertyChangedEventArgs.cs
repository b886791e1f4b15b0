/*
 * Event data of IModalityAudioVideo.AVModalityPropertyChanged: a property named by a string, with
 * an untyped value that listeners must cast.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Conversation
{
    public class ModalityPropertyChangedEventArgs : EventArgs
    {
        public ModalityPropertyChangedEventArgs(string property, object value)
        {
            Property = property;
            Value = value;
        }

        public string Property { get; }

        public object Value { get; }
    }
}
