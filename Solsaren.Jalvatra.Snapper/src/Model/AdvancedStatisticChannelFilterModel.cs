/*
 * Bindable filter entry for one modality type, holding a count and a checked flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;

namespace Solsaren.Jalvatra.Snapper.Model;

public class AdvancedStatisticChannelFilterModel : ObservableRecipient
{
    #region Variables
    
    private int _modalityTypeCount;
    private bool _isModalityTypeChecked;

    #endregion

    #region Properties
    
    /// <summary>
    /// Plain auto-property, so changing it raises no property-change notification, unlike the two
    /// properties below.
    /// </summary>
    public ExtendedModalityType ModalityType { get; set; }
    
    public int ModalityTypeCount
    {
        get => _modalityTypeCount;
        // Raises the change notification on every assignment, even when the value is unchanged.
        set
        {
            _modalityTypeCount = value;
            OnPropertyChanged(nameof(ModalityTypeCount));
        }
    }

    public bool IsModalityTypeChecked
    {
        get => _isModalityTypeChecked;
        set
        {
            _isModalityTypeChecked = value;
            OnPropertyChanged(nameof(IsModalityTypeChecked));
        }
    }
    
    #endregion
}
