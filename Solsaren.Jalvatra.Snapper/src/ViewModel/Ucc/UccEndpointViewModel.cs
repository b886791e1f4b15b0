/*
 * Wraps one UCC endpoint for binding. The names and URIs are read through to the endpoint on every
 * access. The enabled and active flags are copied once at construction and afterwards held and
 * raised locally, so later changes on the endpoint do not show here.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Snapper.ViewModel.Ucc
{
    public class UccEndpointViewModel : ObservableRecipient
    {
        private bool _isEnabled;
        private bool _isActive;
        private readonly IUccEndpoint _endpoint;

        public UccEndpointViewModel(IUccEndpoint endpoint)
        {
            _endpoint = endpoint;
            IsEnabled = endpoint.Enabled;
            IsActive = endpoint.Active;
        }

        public string UccName => _endpoint.UccName;
        public string CallerId => _endpoint.LineUri;
        /// <summary>
        /// An empty or null display name falls back to the endpoint URI.
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(_endpoint.DisplayName) ? _endpoint.Uri : _endpoint.DisplayName;

        public string Uri => _endpoint.Uri;

        public bool IsEnabled
        {
            get => _isEnabled;
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public IUccEndpoint UccEndpoint => _endpoint;

        public override string ToString()
        {
            // Joins the three parts with " - ". An empty caller id leaves "-  -", which collapses
            // to one dash, and Trim strips dashes and spaces at the ends. Example: "Sales", "",
            // "Desk" gives "Sales - Desk". "", "123", "Desk" gives "123 - Desk".
            return string.Format($"{UccName} - {CallerId} - {DisplayName}").Replace("-  -", "-").Trim(' ', '-');
        }
    }
}
