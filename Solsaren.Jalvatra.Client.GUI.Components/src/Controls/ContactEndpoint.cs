using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls;

/// <summary>
/// Button that carries an icon template and a brush for that icon alongside its normal content.
/// </summary>
public class ContactEndpoint : Button
{
	/// <summary>
	/// Null by default, so no icon template is set.
	/// </summary>
	public static readonly DependencyProperty IconTemplateProperty = DependencyProperty.Register("IconTemplate",
		typeof(ControlTemplate), typeof(ContactEndpoint), new PropertyMetadata(null));

	/// <summary>
	/// Inherits is set, so elements below this button that read IconBrush get the value set here,
	/// or Black, unless they set their own.
	/// </summary>
	public static readonly DependencyProperty IconBrushProperty =
		DependencyProperty.Register("IconBrush", typeof(Brush), typeof(ContactEndpoint),
			new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.Inherits));

	/// <summary>
	/// Gets or sets the content "icon" of this <see cref="ContactEndpoint"/> control.
	/// </summary>
	public ControlTemplate IconTemplate
	{
		get => (ControlTemplate)GetValue(IconTemplateProperty);
		set => SetValue(IconTemplateProperty, value);
	}

	/// <summary>
	/// This property defines the icon brush of the <see cref="ContactEndpoint"/> control.
	/// </summary>
	/// <value>
	/// This property takes a <seealso cref="Brush"/> object. Specifies the icon color of the <seealso cref="ContactEndpoint"/> control. 
	/// Default value for the <seealso cref="IconBrushProperty"/> is <seealso cref="Brushes.Black"/>.
	/// </value>
	[Bindable(true)]
	[Category("Appearance")]
	public Brush IconBrush
	{
		get => (Brush)GetValue(IconBrushProperty);
		set => SetValue(IconBrushProperty, value);
	}

	/// <summary>
	/// Points the default style key at this type, so its theme style replaces the plain Button
	/// style.
	/// </summary>
	static ContactEndpoint()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(ContactEndpoint),
			new FrameworkPropertyMetadata(typeof(ContactEndpoint)));
	}
}
