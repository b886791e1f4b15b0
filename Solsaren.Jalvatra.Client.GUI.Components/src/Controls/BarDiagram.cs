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
public class BarDiagram : Control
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
		DependencyProperty.Register("Title", typeof(string), typeof(BarDiagram), new PropertyMetadata(""));

	/// <summary>
	/// Changing MaxValue clamps Value and redraws the bar through OnMaxValueChanged.
	/// </summary>
	public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue",
		typeof(double), typeof(BarDiagram), new FrameworkPropertyMetadata(100.0, OnMaxValueChanged));

	/// <summary>
	/// Coerced into 0..MaxValue on every set, and each accepted change resizes the foreground bar.
	/// </summary>
	public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
		typeof(double), typeof(BarDiagram), new FrameworkPropertyMetadata(0.0,
			FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

	public static readonly DependencyProperty BarBackgroundProperty = DependencyProperty.Register(
		"BarBackground", typeof(Brush), typeof(BarDiagram),
		new PropertyMetadata(new SolidColorBrush(Color.FromRgb(214, 219, 221))));

	public static readonly DependencyProperty BarFillProperty = DependencyProperty.Register("BarFill",
		typeof(Brush), typeof(BarDiagram),
		new PropertyMetadata(new SolidColorBrush(Color.FromRgb(142, 192, 69))));

	public static readonly DependencyProperty IsValueVisibleProperty = DependencyProperty.Register(
		"IsValueVisible", typeof(bool), typeof(BarDiagram), new PropertyMetadata(true));

	/// <summary>
	/// Looked up once, when the type is first initialised. Application.Current must exist by then,
	/// and a missing key leaves the default null. Later changes to that resource never reach the
	/// default.
	/// </summary>
	public static readonly DependencyProperty TextStyleProperty = DependencyProperty.Register("TextStyle",
		typeof(Style), typeof(BarDiagram),
		new PropertyMetadata((Style)Application.Current.Resources["BarDiagramTextStyle"]));

	public static readonly DependencyProperty LabelContainerWidthProperty = DependencyProperty.Register(
		"LabelContainerWidth", typeof(GridLength), typeof(BarDiagram), new PropertyMetadata(GridLength.Auto));

	public static readonly DependencyProperty ValueContainerWidthProperty = DependencyProperty.Register(
		"ValueContainerWidth", typeof(GridLength), typeof(BarDiagram), new PropertyMetadata(GridLength.Auto));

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
	/// Coercion of Value does not rerun by itself when the maximum drops, so Value is clamped here.
	/// The bar is then resized because the scale changed even if Value did not.
	/// </summary>
	private static void OnMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
	{
		var arc = d as BarDiagram;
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
	///     This example creates a new <see cref="BarDiagram" /> using the current
	///     value and maximum value.
	///     <code lang="XAML">
	/// 		<solsaren:BarDiagram Value="{Binding CurrentBar}" MaxValue="{Binding MaximumBar}"/>
	/// 	</code>
	/// </example>
	public double Value
	{
		get => (double)GetValue(ValueProperty);
		set => this.SetValue(ValueProperty, value);
	}

	private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
	{
		var arc = d as BarDiagram;
		if (arc == null)
		{
			return;
		}

		arc.CalculateBarWidth();
	}

	private static object CoerceValue(DependencyObject element, object baseValue)
	{
		var arc = (BarDiagram)element;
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

	public bool IsValueVisible
	{
		get => (bool)GetValue(IsValueVisibleProperty);
		set => this.SetValue(IsValueVisibleProperty, value);
	}

	public Style TextStyle
	{
		get => (Style)GetValue(TextStyleProperty);
		set => this.SetValue(TextStyleProperty, value);
	}

	public GridLength LabelContainerWidth
	{
		get => (GridLength)GetValue(LabelContainerWidthProperty);
		set => this.SetValue(LabelContainerWidthProperty, value);
	}

	public GridLength ValueContainerWidth
	{
		get => (GridLength)GetValue(ValueContainerWidthProperty);
		set => this.SetValue(ValueContainerWidthProperty, value);
	}

	/// <summary>
	/// Points the default style key at this type, so the theme style keyed by BarDiagram is
	/// applied.
	/// </summary>
	static BarDiagram()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(BarDiagram),
			new FrameworkPropertyMetadata(typeof(BarDiagram)));
	}

	/// <summary>
	/// Template parts are looked up again every time a template is applied.
	/// </summary>
	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		AttachToVisualTree();
	}

	/// <summary>
	/// Only width feeds the bar size, so resizes that change only the height are skipped. The first
	/// layout pass also arrives here, since the previous width starts at 0.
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

	/// <summary>
	/// Without PART_BarBackground the bar never resizes, because it supplies both the track width
	/// and the size hook.
	/// </summary>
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
	/// Does nothing until both template parts are found, so values set before the template is
	/// applied are drawn on a later call, such as the first SizeChanged.
	/// </summary>
	private void CalculateBarWidth()
	{
		if (BarBackgroundBorder == null || BarForegroundBorder == null)
		{
			return;
		}

		// Scales the track width: 200 px wide, MaxValue 100 and Value 25 give 50 px. Before layout
		// ActualWidth is 0, so the width is 0.
		var width = BarBackgroundBorder.ActualWidth / MaxValue * Value;

		BarForegroundBorder.Width = width;
	}
}
