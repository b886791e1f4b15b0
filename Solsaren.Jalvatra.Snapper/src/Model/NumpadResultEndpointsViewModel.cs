/*
 * Bindable popup model listing the endpoints for a numpad result, with an open flag and a height
 * derived from the number of endpoints.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Solsaren.Jalvatra.Client.GUI.Interface;

namespace Solsaren.Jalvatra.Snapper.Model;

public class NumpadResultEndpointsViewModel : ObservableRecipient
{

    #region Variables

    /// <summary>
    /// Starts as an empty list from the constructor, so Height can be read before Show is called.
    /// </summary>
    private IEnumerable<IEndpoint> _endpoints;
    private bool _isOpen;

    #endregion
    
    #region Ctor

    public NumpadResultEndpointsViewModel()
    {
        Endpoints = new List<IEndpoint>();
    }


    #endregion
    
    #region Properties

    public IEnumerable<IEndpoint> Endpoints
    {
        get => _endpoints;
        set
        {
            _endpoints = value;
            OnPropertyChanged(nameof(Endpoints));
        }
    }

    public bool IsOpen
    {
        get => _isOpen;
        set
        {
            _isOpen = value;
            OnPropertyChanged(nameof(IsOpen));
        }
    }
    
    /// <summary>
    /// Allows 35 units per endpoint plus 2, so three endpoints give 3 × 35 + 2 = 107. Count() walks
    /// the sequence on each read.
    /// </summary>
    public double Height => Endpoints.Count() * 35 + 2;

    #endregion

    #region Methods

    /// <summary>
    /// Height has no setter notification of its own, so it is announced here after the new
    /// endpoints are assigned. Setting Endpoints directly leaves a bound Height stale.
    /// </summary>
    public void Show(IEnumerable<IEndpoint> endpoints)
    {
        Endpoints = endpoints;
        IsOpen = true;
        OnPropertyChanged(nameof(Height));
    }
    
    #endregion
}
