/*
 * Bindable wrapper around a plugin's PluginInfo that exposes its name, version, vendor, author and
 * description, plus two plugin UI controls set by callers.
 */
using System;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using PluginInfo = Solsaren.Jalvatra.Client.Core.System.PluginManager.PluginInfo;

namespace Solsaren.Jalvatra.Snapper.Model;

public class PluginModel : ObservableRecipient
{
    private readonly PluginInfo _pluginInfo;
    private UserControl? _userControl;
    private UserControl? _userControlV8;
            
    public PluginModel(PluginInfo pluginInfo)
    {
        // A null PluginInfo throws ArgumentNullException, so the metadata getters can rely on it
        // being present.
        _pluginInfo = pluginInfo ?? throw new ArgumentNullException(nameof(pluginInfo));
    }

    public string Name => _pluginInfo.PluginName;

    /// <summary>
    /// Read from the PluginInfo on every access, with VendorVersion converted to text through
    /// ToString.
    /// </summary>
    public string Version => _pluginInfo.VendorVersion.ToString();

    public string Vendor => _pluginInfo.Vendor;

    public string Author => _pluginInfo.Author;

    public string Description => _pluginInfo.Description;

    /// <summary>
    /// Starts null until a caller assigns a control, even though the property type is non-nullable.
    /// </summary>
    public UserControl UserControl
    {
        get => _userControl;
        set
        {
            _userControl = value;
            OnPropertyChanged(nameof(UserControl));
        }
    }
    
    /// <summary>
    /// Second UI control slot, also null until assigned, with its own change notification.
    /// </summary>
    public UserControl UserControlV8
    {
        get => _userControlV8;
        set
        {
            _userControlV8 = value;
            OnPropertyChanged(nameof(UserControlV8));
        }
    }
}
