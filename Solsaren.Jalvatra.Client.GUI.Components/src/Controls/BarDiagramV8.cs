using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls;

/// <summary>
///     Bar diagram for callstats.
/// </summary>
[TemplatePart(Name = "PART_BarBackground", Type = typeof(Border))]
[TemplatePart(Name = "PART_BarForeground", Type = typeof(Border))]
public class BarDiagramV8 : Control
{
	/// <summary>
	///     The bar diagram border inside this control.
	/// </summary>
	protected Border? BarBackgroundBorder;

	/// <summary>
	///     The bar diagram border inside this control.
	/// </summary>
	protected Border? BarForegroundBorder;

	public static readonly DependencyProperty TitleProperty =
		DependencyProperty.Register("Title", typeof(string), typeof(BarDiagramV8), new PropertyMetadata(""));

	/// <summary>
	/// Changing MaxValue clamps Value and redraws the bar through OnMaxValueChanged.
	/// </summary>
	public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue",
		typeof(double), typeof(BarDiagramV8), new FrameworkPropertyMetadata(100.0, OnMaxValueChanged));

	/// <summary>
	/// Coerced into 0..MaxValue on every set, and each accepted change resizes the foreground bar.
	/// </summary>
	public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
		typeof(double), typeof(BarDiagramV8), new FrameworkPropertyMetadata(0.0,
			FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

	public static readonly DependencyProperty BarBackgroundProperty = DependencyProperty.Register(
		"BarBackground", typeof(Brush), typeof(BarDiagramV8),
		new PropertyMetadata(new SolidColorBrush(Color.FromRgb(214, 219, 221))));

	public static readonly DependencyProperty BarFillProperty = DependencyProperty.Register("BarFill",
		typeof(Brush), typeof(BarDiagramV8),
		new PropertyMetadata(new SolidColorBrush(Color.FromRgb(142, 192, 69))));

	/// <summary>
	/// Read once, at type initialisation. Application.Current must exist then, and a missing key
	/// gives a null default.
	/// </summary>
	public static readonly DependencyProperty TextStyleProperty = DependencyProperty.Register("TextStyle",
		typeof(Style), typeof(BarDiagramV8),
		new PropertyMetadata((Style)Application.Current.Resources["BarDiagramTextStyle"]));

	/// <summary>
	///     Title of the bar
	/// </summary>
	public string? Title
	{
		get => (string)GetValue(TitleProperty);
		set => this.SetValue(TitleProperty, value);
	}

	/// <summary>
	///     Gets or sets the maximum value of the diagram.
	/// </summary>
	public double MaxValue
	{
		get => (double)GetValue(MaxValueProperty);
		set => this.SetValue(MaxValueProperty, value);
	}

	/// <summary>
	/// The current Value is clamped here because lowering the maximum does not re-coerce it. The
	/// bar is resized even when Value stays the same.
	/// </summary>
	private static void OnMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
	{
		var arc = d as BarDiagramV8;
		if (arc == null)
		{
			return;
		}

		var maximum = (double)args.NewValue;
		if (maximum < arc.Value)
		{
			arc.Value = maximum;
		}

		arc.CalculateBarWidth();
	}

	/// <summary>
	///     Gets or sets the value of the progress bar.
	/// </summary>
	/// <remarks>
	///     This value is evaluated against the MaxValue property to determine what
	///     percentage of the progress bar should be filled.
	///     Valid values are between 0 and MaxValue, inclusive. The default is 0.
	/// </remarks>
	/// <example>
	///     This example creates a new <see cref="BarDiagramV8" /> using the current
	///     value and maximum value.
	///     <code lang="XAML">
	/// 		<solsaren:BarDiagramV8 Value="{Binding CurrentBar}" MaxValue="{Binding MaximumBar}"/>
	/// 	</code>
	/// </example>
	public double Value
	{
		get => (double)GetValue(ValueProperty);
		set => this.SetValue(ValueProperty, value);
	}

	private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
	{
		var arc = d as BarDiagramV8;
		if (arc == null)
		{
			return;
		}

		arc.CalculateBarWidth();
	}

	private static object CoerceValue(DependencyObject element, object baseValue)
	{
		var arc = (BarDiagramV8)element;
		var value = (double)baseValue;

		arc.CoerceValueToBounds(ref value);

		return value;
	}

	private void CoerceValueToBounds(ref double value)
	{
		if (value < 0)
		{
			value = 0;
		}
		else if (value > MaxValue)
		{
			value = MaxValue;
		}
	}

	/// <summary>
	///     This property defines the background color of the bar diagram.
	/// </summary>
	/// <value>
	///     This property takes a <seealso cref="Brush" /> object. Specifies the color of the Bar Background arc. Default value
	///     for the <seealso cref="BarBackground" /> is a <seealso cref="SolidColorBrush" /> of color #FFD6DBDD.
	/// </value>
	[Bindable(true)]
	[Category("Appearance")]
	public Brush BarBackground
	{
		get => (Brush)GetValue(BarBackgroundProperty);
		set => this.SetValue(BarBackgroundProperty, value);
	}

	/// <summary>
	///     This property defines the background color of the diagram bar.
	/// </summary>
	/// <value>
	///     This property takes a <seealso cref="Brush" /> object. Specifies the color of the Bar arc. Default value for the
	///     <seealso cref="BarFill" /> is a <seealso cref="SolidColorBrush" /> of color #FF8EC045.
	/// </value>
	[Bindable(true)]
	[Category("Appearance")]
	public Brush BarFill
	{
		get => (Brush)GetValue(BarFillProperty);
		set => this.SetValue(BarFillProperty, value);
	}

	public Style TextStyle
	{
		get => (Style)GetValue(TextStyleProperty);
		set => this.SetValue(TextStyleProperty, value);
	}

	/// <summary>
	/// Points the default style key at this type, so the theme style keyed by BarDiagramV8 is
	/// applied.
	/// </summary>
	static BarDiagramV8()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(BarDiagramV8),
			new FrameworkPropertyMetadata(typeof(BarDiagramV8)));
	}

	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		AttachToVisualTree();
	}

	/// <summary>
	/// Height-only resizes are ignored. The first layout pass still recalculates, since the
	/// previous width starts at 0.
	/// </summary>
	private void BarBackgroundBorderOnSizeChanged(object sender, SizeChangedEventArgs args)
	{
		if (args.NewSize.Width == args.PreviousSize.Width)
		{
			return;
		}

		CalculateBarWidth();
	}

	private void AttachToVisualTree()
	{
		AttachBackgoundBar();
		AttachForegroundBar();
	}

	private void AttachBackgoundBar()
	{
		if (GetTemplateChild("PART_BarBackground") is not Border background)
		{
			return;
		}

		BarBackgroundBorder = background;
		BarBackgroundBorder.SizeChanged += BarBackgroundBorderOnSizeChanged;
	}

	private void AttachForegroundBar()
	{
		if (GetTemplateChild("PART_BarForeground") is not Border foreground)
		{
			return;
		}

		BarForegroundBorder = foreground;
	}

	/// <summary>
	/// Returns early until both template parts exist, so earlier value changes wait for the next
	/// resize or value change.
	/// </summary>
	private void CalculateBarWidth()
	{
		if (BarBackgroundBorder == null || BarForegroundBorder == null)
		{
			return;
		}

		// For example, a track 300 px wide with MaxValue 60 and Value 15 gives 75 px.
		var width = BarBackgroundBorder.ActualWidth / MaxValue * Value;

		BarForegroundBorder.Width = width;
	}
}
