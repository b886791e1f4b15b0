/*
 * Lets a view model ask FocusControlBehavior to focus an element by raising Focusing.
 */
using System;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Interfaces;

public interface IFocus
{
    event EventHandler Focusing;
    void StartFocus();
}
