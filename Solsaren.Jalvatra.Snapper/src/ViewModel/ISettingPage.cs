using System.Collections.Generic;
using Solsaren.Jalvatra.Configuration;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    /// A settings page whose entries are stored in one configuration group, by the entry's key.
    /// </summary>
    public interface ISettingPage
    {
        Dictionary<string, SettingItemViewModel> SettingInformation { get; }
        ConfigurableGroup Config { get; }
    }
}
