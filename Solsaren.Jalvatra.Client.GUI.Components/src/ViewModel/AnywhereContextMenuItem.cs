/*
 * A bindable description of one context-menu entry: a header, a command with its parameter, an
 * enabled flag and an optional list of child entries of the same type, which forms submenus. Each
 * setter stores the value and then raises a change notification naming that property, so bound
 * menus refresh. No setter compares old and new values, so assigning an equal value still
 * notifies.
 */
using Solsaren.Jalvatra.Generic;
using System.Collections.Generic;
using System.Windows.Input;

namespace Solsaren.Jalvatra.Client.GUI.Components.ViewModel
{
    public class AnywhereContextMenuItem : NotifyPropertyChangedBase
    {
        private string _header;
        private ICommand _command;
        private bool _isEnabled;
        private object _commandParameter;
        private List<AnywhereContextMenuItem> _items;

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                NotifyPropertyChanged(nameof(Header));
            }
        }

        public ICommand Command
        {
            get { return _command; }
            set
            {
                _command = value;
                NotifyPropertyChanged(nameof(Command));
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged(nameof(IsEnabled));
            }
        }

        public object CommandParameter
        {
            get { return _commandParameter; }
            set
            {
                _commandParameter = value;
                NotifyPropertyChanged(nameof(CommandParameter));
            }
        }

        /// <summary>
        /// Stays null unless assigned, since the constructor never sets it, so a leaf item has no
        /// child list.
        /// </summary>
        public List<AnywhereContextMenuItem> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                NotifyPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Goes through the public setters, so each assignment raises its notification; the
        /// parameter defaults to null and the entry to enabled.
        /// </summary>
        public AnywhereContextMenuItem(string header, ICommand command, object commandParameter = null, bool isEnabled = true)
        {
            Header = header;
            Command = command;
            CommandParameter = commandParameter;
            IsEnabled = isEnabled;
        }
    }
}
