/*
 * Supplies KeyBindingBehavior's bindings; raising KeyBindingListChanged makes it remove and re-add
 * KeyBindingList.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Interfaces;

public interface IKeyBinding
{
    List<InputBinding> KeyBindingList { get; }
    event EventHandler<EventArgs> KeyBindingListChanged;
}
