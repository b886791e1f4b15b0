/*
 * Each e-mail is keyed by Id, and EmailStatePropertyChanged carries no data, so listeners read the
 * properties below again.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// An e-mail handled by the contact centre.
    /// </summary>
    public interface IEmailState
    {
        event EventHandler<EmailStatePropertyEventArgs> EmailStatePropertyChanged;

        Guid Id { get; }

        string From { get; }

        string Skill { get; }

        /// <summary>
        /// State is text here, not the State enum.
        /// </summary>
        string State { get; }

        string AgentSipUri { get; }

        DateTime Received { get; }

        DateTime InQueueSince { get; }

        DateTime InStateSince { get; }
    }
}
