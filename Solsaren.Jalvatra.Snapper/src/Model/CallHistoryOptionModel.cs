/*
 * Pairs an optional call history item view model with an optional placeholder object, either of
 * which may be null.
 */
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.Model;

public class CallHistoryOptionModel
{
    #region Properties
    
    public CallHistoryItemViewModel? ViewModel { get; set; }
    
    public object? PlaceHolder { get; set; }
    
    #endregion
}
