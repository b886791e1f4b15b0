/*
 * Code-behind for a user control whose two bindable values, Endpoints and Action, live in WPF
 * dependency properties rather than fields, so XAML bindings and styles can set them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.GUI.Interface;

namespace Solsaren.Jalvatra.Snapper.View;

/// <summary>
/// Interaction logic for NumpadResultOptionV8.xaml
/// </summary>
public partial class NumpadResultOptionV8 : UserControl
{
    /// <summary>
    /// Without a binding or setter, Action reads as the enum's zero value.
    /// </summary>
    public static readonly DependencyProperty ActionProperty =
        DependencyProperty.Register(nameof(Action), typeof(ContactAction), typeof(NumpadResultOptionV8), new PropertyMetadata(default(ContactAction)));

    /// <summary>
    /// No metadata is given, so Endpoints defaults to null until something sets it.
    /// </summary>
    public static readonly DependencyProperty EndpointsProperty =
        DependencyProperty.Register(nameof(Endpoints), typeof(IEnumerable<IEndpoint>), typeof(NumpadResultOptionV8));

    public NumpadResultOptionV8()
    {
        InitializeComponent();
    }

    public IEnumerable<IEndpoint> Endpoints
    {
        // The wrappers just pass through to the property system; bindings bypass them.
        get => (IEnumerable<IEndpoint>)GetValue(EndpointsProperty);
        set => SetValue(EndpointsProperty, value);
    }

    public ContactAction Action
    {
        get => (ContactAction)GetValue(ActionProperty);
        set => SetValue(ActionProperty, value);
    }
}
