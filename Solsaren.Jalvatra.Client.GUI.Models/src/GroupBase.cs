using Solsaren.Jalvatra.Client.GUI.Interface;

namespace Solsaren.Jalvatra.Client.GUI.Models
{
    /// <summary>
    /// A contact group of the client as the views bind it.
    /// </summary>
    public class GroupBase : IGroup
    {
        private readonly Client.Interface.IGroup _adapterGroup;

        public GroupBase(Client.Interface.IGroup group)
        {
            _adapterGroup = group;
        }
    }
}
