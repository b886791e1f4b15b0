/*
 * Copies the InputBindings listed by an IKeyBinding DataContext onto the attached element and
 * keeps them up to date. Every binding that is added is also recorded, so a later pass removes
 * exactly those entries and leaves other InputBindings on the element untouched. A new
 * DataContext, or a KeyBindingListChanged event, calls SetBindings, which first removes the
 * recorded bindings and then adds the current list. A DataContext that is not an IKeyBinding
 * removes them and clears the view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Interfaces;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Behaviors;

public class KeyBindingBehavior : Behavior<FrameworkElement>
{
    private FrameworkElement _element;
    private IKeyBinding _bindings;
    /// <summary>
    /// Holds only the bindings this behavior added, in the order added; it is the source of truth
    /// for removal, because the view model's list may already have changed.
    /// </summary>
    private readonly List<InputBinding> _applied = new List<InputBinding>();

    protected override void OnAttached()
    {
        base.OnAttached();
        _element = this.AssociatedObject;
        var binding = this.AssociatedObject.DataContext as IKeyBinding;
        SetBindings(binding);
        this.AssociatedObject.DataContextChanged += AssociatedObject_DataContextChanged;
    }

    protected override void OnDetaching()
    {
        this.AssociatedObject.DataContextChanged -= AssociatedObject_DataContextChanged;
        // Detaching unsubscribes from the view model's change event and clears the references.
        if (_bindings != null)
        {
            _bindings.KeyBindingListChanged -= BindingsOnKeyBindingListChanged;
        }

        this._element = null;
        this._bindings = null;
        base.OnDetaching();
    }

    private void AssociatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var binding = this.AssociatedObject.DataContext as IKeyBinding;
        SetBindings(binding);
    }

    private void SetBindings(IKeyBinding binding)
    {
        if (binding != null)
        {
            // Removal must happen before the new list is added; otherwise bindings that appear in
            // both lists would be present twice.
            if (_bindings != null)
            {
                _bindings.KeyBindingListChanged -= BindingsOnKeyBindingListChanged;

                foreach (var i in _applied)
                {
                    _element.InputBindings.Remove(i);
                }
                _applied.Clear();
            }

            _bindings = binding;
            _bindings.KeyBindingListChanged += BindingsOnKeyBindingListChanged;
            // A null list still leaves the subscription in place, so a later change event can add
            // bindings once the list exists.
            if (_bindings.KeyBindingList == null)
            {
                return;
            }
            foreach (var i in _bindings.KeyBindingList)
            {
                _element.InputBindings.Add(i);
                _applied.Add(i);
            }
        }
        else
        {
            // Clearing also covers the first attach with a non-matching DataContext, where the
            // recorded list is empty and the loop does nothing.
            foreach (var i in _applied)
            {
                _element.InputBindings.Remove(i);
            }
            _applied.Clear();

            _bindings = null;
        }
    }

    /// <summary>
    /// On a change, SetBindings is called with the same instance. The removal pass uses the
    /// bindings recorded when they were added, so entries dropped from the list are removed too.
    /// </summary>
    private void BindingsOnKeyBindingListChanged(object sender, EventArgs eventArgs)
    {
        var binding = sender as IKeyBinding;
        SetBindings(binding);
    }
}
