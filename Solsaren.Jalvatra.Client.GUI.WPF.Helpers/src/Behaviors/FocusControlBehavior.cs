/*
 * Focuses the attached element whenever an IFocus view model in its DataContext raises Focusing.
 * If the element is hidden at that moment, the request is remembered in a flag and carried out on
 * the next change to visible. The actual focusing is queued through
 * DispatcherHelper.CheckBeginInvokeOnUI, with special handling for ListView and TextBox. Only one
 * view model is subscribed at a time: SetInterface detaches the old one before attaching the new
 * one. Unloaded drops all subscriptions, and because the Loaded handler itself stays attached, the
 * next Loaded rebuilds them from the current DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Interfaces;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Behaviors;

public class FocusControlBehavior : Behavior<FrameworkElement>
{
    private FrameworkElement _control;
    private IFocus _focusObject;
    /// <summary>
    /// Set when focus is requested while the element is hidden; cleared by the first visibility
    /// change that finds the element visible, so one deferred request causes one focus.
    /// </summary>
    private bool _waitForVisible;

    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.DataContextChanged += AssociatedObject_DataContextChanged;

        _control = AssociatedObject;

        if (_control != null)
        {
            _control.IsVisibleChanged += Control_IsVisibleChanged;
        }

        SetInterface(AssociatedObject.DataContext as IFocus);

        AssociatedObject.Unloaded += AssociatedObject_Unloaded;
        AssociatedObject.Loaded += AssociatedObject_Loaded;
    }

    private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
    {
        // Each handler is removed before it is added, so repeated Loaded events leave exactly one
        // subscription instead of stacking duplicates.
        AssociatedObject.DataContextChanged -= AssociatedObject_DataContextChanged;
        AssociatedObject.DataContextChanged += AssociatedObject_DataContextChanged;
        _control.IsVisibleChanged -= Control_IsVisibleChanged;
        _control.IsVisibleChanged += Control_IsVisibleChanged;
        AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
        AssociatedObject.Unloaded += AssociatedObject_Unloaded;
        SetInterface(AssociatedObject.DataContext as IFocus);
    }

    /// <summary>
    /// All handlers are removed on Unloaded and subscribed again when the element is loaded again.
    /// </summary>
    protected void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
    {
        AssociatedObject.DataContextChanged -= AssociatedObject_DataContextChanged;
        _control.IsVisibleChanged -= Control_IsVisibleChanged;
        AssociatedObject.Unloaded -= AssociatedObject_Unloaded;

        if (_focusObject == null)
        {
            return;
        }

        _focusObject.Focusing -= FocusObjectOnFocusing;
        _focusObject = null;
    }

    protected void AssociatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        SetInterface(AssociatedObject.DataContext as IFocus);
    }

    protected void SetInterface(IFocus item)
    {
        // Unsubscribing first means a view model that was replaced no longer moves focus here.
        if (_focusObject != null)
        {
            _focusObject.Focusing -= FocusObjectOnFocusing;
            _focusObject = null;
        }

        // A null or non-IFocus DataContext leaves the behavior with no view model, so Focusing
        // events are ignored until a matching DataContext arrives.
        if (item == null)
        {
            return;
        }

        _focusObject = item;
        _focusObject.Focusing += FocusObjectOnFocusing;
    }

    private void FocusObjectOnFocusing(object sender, EventArgs e)
    {
        Focus();
    }

    protected void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Visibility changes with no pending request, and changes to hidden, do nothing.
        if (!_waitForVisible || !_control.IsVisible)
        {
            return;
        }

        _waitForVisible = false;
        Focus();
    }

    private void Focus()
    {
        if (!_control.IsVisible)
        {
            _waitForVisible = true;
            return;
        }

        if (_control is ListView listview)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // ContainerFromIndex returns null when the list is empty or its first container
                // has not been generated yet; in that case the ListView itself receives focus
                // instead of its first row.
                if (listview.ItemContainerGenerator.ContainerFromIndex(0) is ListBoxItem item)
                {
                    // Selecting the first row's data item keeps the selection in step with the row
                    // that gets focus.
                    listview.SelectedItem = item.DataContext;
                    item.Focus();
                }
                else
                {
                    _control.Focus();
                }
            });
        }
        else if (_control is TextBox)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _control.Focus();
                // UIElement.Focus is followed by an explicit Keyboard.Focus so the TextBox gets
                // keyboard focus in addition to whatever Focus() did.
                System.Windows.Input.Keyboard.Focus(_control);
            });
        }
        else
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _control.Focus();
            });
        }
    }
}
