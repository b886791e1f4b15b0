/*
 * Bindable pair of integers, Value and Count.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Solsaren.Jalvatra.Snapper.Model;

public class AdvancedStatisticTypeCollectionModel : ObservableRecipient
{
    #region Variables

    private int _value;
    private int _count;
    
    #endregion
    
    #region Properties
    
    public int Value
    {
        get => _value;
        // Both setters raise the change notification on every assignment, including ones that do
        // not change the value.
        set
        {
            _value = value;
            OnPropertyChanged(nameof(Value));
        }
    }
    
    public int Count
    {
        get => _count;
        set
        {
            _count = value;
            OnPropertyChanged(nameof(Count));
        }
    }
    
    #endregion
}
