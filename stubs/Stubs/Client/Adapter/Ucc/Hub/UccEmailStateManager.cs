// Stand-in for the e-mail manager of one contact centre of the contact-centre (UCC) hub adapter: the e-mails a
// stand-in contact centre (ContactCentre) sent over the dashboard hub.
using System;
using System.Collections.Generic;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccEmailStateManager : IEmailStateManager
    {
        private readonly UccManager _owner;
        private readonly List<IEmailState> _emailStates = new List<IEmailState>();

        internal UccEmailStateManager(UccManager owner)
        {
            _owner = owner;
        }

        public event EventHandler<EmailStateEventArgs> UccEmailStateAdded;

        public event EventHandler<EmailStateEventArgs> UccEmailStateRemoved;

        public IEnumerable<IEmailState> EmailStates => Mirror.Copy(_emailStates);

        internal void Sync(IEnumerable<IEmailState> emailStates)
        {
            Mirror.Sync(_emailStates, emailStates,
                added => UccEmailStateAdded?.Invoke(this, new EmailStateEventArgs(_owner.Name, added)),
                removed => UccEmailStateRemoved?.Invoke(this, new EmailStateEventArgs(_owner.Name, removed)));
        }
    }
}
