using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.GUI.Components.Interfaces;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.GUI.Components
{
    /// <summary>
    /// An item of a scrolled list that does its work only while it is shown: InitAsync runs when
    /// IsInView turns true, UninitAsync when it turns false again.
    /// </summary>
    public class ScrollViewItemBase : IScrollViewItem, INotifyPropertyChanged
    {
        private static readonly Logger _log = new Logger(nameof(ScrollViewItemBase));

        private bool _isInView;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setting the value it already has does nothing, so InitAsync and UninitAsync take turns
        /// and never run twice in a row.
        /// </summary>
        public bool IsInView
        {
            get => _isInView;
            set
            {
                if (_isInView == value)
                {
                    return;
                }

                _isInView = value;
                NotifyPropertyChanged(nameof(IsInView));
                OnIsInViewChanged(value);
            }
        }

        public virtual Task InitAsync()
        {
            return Task.CompletedTask;
        }

        public virtual Task UninitAsync()
        {
            return Task.CompletedTask;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The setter does not wait for the work; a failure is logged.
        /// </summary>
        private async void OnIsInViewChanged(bool isInView)
        {
            try
            {
                if (isInView)
                {
                    await InitAsync();
                }
                else
                {
                    await UninitAsync();
                }
            }
            catch (Exception e)
            {
                _log.Error(nameof(OnIsInViewChanged), e);
            }
        }
    }
}
