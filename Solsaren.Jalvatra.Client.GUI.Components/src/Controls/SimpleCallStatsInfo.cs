/*
 * Holds a label string and a value string, each with an optional Style, for a template to show; no
 * code runs when any of them changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls;

public class SimpleCallStatsInfo : Control
{
	public static readonly DependencyProperty LabelProperty =
		DependencyProperty.Register("Label", typeof(string), typeof(SimpleCallStatsInfo), new PropertyMetadata(""));

	/// <summary>
	/// The null callback picks the callback-only metadata overload, so nothing runs on change and
	/// the default is null.
	/// </summary>
	public static readonly DependencyProperty LabelStyleProperty = DependencyProperty.Register(
		"LabelStyle", typeof(Style), typeof(SimpleCallStatsInfo), new PropertyMetadata(default(PropertyChangedCallback)));

	public static readonly DependencyProperty ValueProperty =
		DependencyProperty.Register("Value", typeof(string), typeof(SimpleCallStatsInfo), new PropertyMetadata(""));

	public static readonly DependencyProperty ValueStyleProperty = DependencyProperty.Register(
		"ValueStyle", typeof(Style), typeof(SimpleCallStatsInfo), new PropertyMetadata(default(PropertyChangedCallback)));

	public string Label
	{
		get => (string)GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	public Style LabelStyle
	{
		get => (Style)GetValue(LabelStyleProperty);
		set => SetValue(LabelStyleProperty, value);
	}

	/// <summary>
	/// Held as text, so any number formatting happens before it is set; defaults to empty.
	/// </summary>
	public string Value
	{
		get => (string)GetValue(ValueProperty);
		set => SetValue(ValueProperty, value);
	}

	public Style ValueStyle
	{
		get => (Style)GetValue(ValueStyleProperty);
		set => SetValue(ValueStyleProperty, value);
	}

	/// <summary>
	/// Makes WPF look up a style keyed to this type instead of the base Control style.
	/// </summary>
	static SimpleCallStatsInfo()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(SimpleCallStatsInfo),
			new FrameworkPropertyMetadata(typeof(SimpleCallStatsInfo)));
	}
}
