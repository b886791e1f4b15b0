using System;

namespace Solsaren.Jalvatra.Client.Interface
{
    /// <summary>
    /// Raised by a contact-centre hub connection whose keep-alive went missing or came back. Name
    /// is
    /// the hub ("AttendantHub", "DashboardHub"), Url its address.
    /// </summary>
    public class HubConnectionTimedOutEventArgs : EventArgs
    {
        public HubConnectionTimedOutEventArgs(string name, string url, HubConnectionTimedOutState timedOutState)
        {
            Name = name;
            Url = url;
            TimedOutState = timedOutState;
        }

        public string Name { get; }

        public string Url { get; }

        public HubConnectionTimedOutState TimedOutState { get; }
    }
}
