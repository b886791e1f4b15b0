/*
 * Names the dialogue whose supervisor session ended; ISupervisorManager.UccDialogueSupervisorEnded
 * sends it.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class DialogueSupervisorEndedEventArgs : EventArgs
    {
        public DialogueSupervisorEndedEventArgs(string dialogueId)
        {
            DialogueId = dialogueId;
        }

        public string DialogueId { get; }
    }
}
