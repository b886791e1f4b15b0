using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls;

/// <summary>
///     Arc diagram for callstats, consisting of an inner and outer ring.
/// </summary>
public class ArcDiagramV8 : ContentPresenter
{
	/// <summary>
	/// Lowering InnerMaxValue does not re-run coercion on the current InnerValue, so
	/// OnInnerMaxValueChanged clamps the value itself.
	/// </summary>
	public static readonly DependencyProperty InnerMaxValueProperty =
		DependencyProperty.Register("InnerMaxValue", typeof(double), typeof(ArcDiagramV8),
			new FrameworkPropertyMetadata(100.0, OnInnerMaxValueChanged));

	/// <summary>
	/// Coerced into 0..InnerMaxValue each time it is set, and the change callback then recomputes
	/// InnerEndArcAngle.
	/// </summary>
	public static readonly DependencyProperty InnerValueProperty = DependencyProperty.Register("InnerValue",
		typeof(double), typeof(ArcDiagramV8), new FrameworkPropertyMetadata(0.0,
			FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnInnerValueChanged, CoerceInnerValue));

	public static readonly DependencyProperty OuterMaxValueProperty =
		DependencyProperty.Register("OuterMaxValue", typeof(double), typeof(ArcDiagramV8),
			new FrameworkPropertyMetadata(100.0, OnOuterMaxValueChanged));

	public static readonly DependencyProperty OuterValueProperty = DependencyProperty.Register("OuterValue",
		typeof(double), typeof(ArcDiagramV8), new FrameworkPropertyMetadata(0.0,
			FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnOuterValueChanged, CoerceOuterValue));

	/// <summary>
	/// Each default brush is a single instance held in the metadata and shared by every
	/// ArcDiagramV8 that does not set its own.
	/// </summary>
	public static readonly DependencyProperty InnerArcBackgroundProperty = DependencyProperty.Register(
		"InnerArcBackground", typeof(Brush), typeof(ArcDiagramV8),
		new PropertyMetadata(new SolidColorBrush(Color.FromRgb(214, 219, 221))));

	public static readonly DependencyProperty OuterArcBackgroundProperty = DependencyProperty.Register(
		"OuterArcBackground", typeof(Brush), typeof(ArcDiagramV8),
		new PropertyMetadata(new SolidColorBrush(Color.FromRgb(214, 219, 221))));

	public static readonly DependencyProperty InnerArcFillProperty = DependencyProperty.Register("InnerArcFill",
		typeof(Brush), typeof(ArcDiagramV8),
		new PropertyMetadata(new SolidColorBrush(Color.FromRgb(142, 192, 69))));

	public static readonly DependencyProperty OuterArcFillProperty = DependencyProperty.Register("OuterArcFill",
		typeof(Brush), typeof(ArcDiagramV8),
		new PropertyMetadata(new SolidColorBrush(Color.FromRgb(142, 192, 69))));

	/// <summary>
	/// Computed output that only ChangeInnerArcEndAngle sets. With a positive maximum it stays
	/// between 0 and 360 degrees, because the value never exceeds the maximum.
	/// </summary>
	public static readonly DependencyProperty InnerEndArcAngleProperty = DependencyProperty.Register(
		"InnerEndArcAngle", typeof(double), typeof(ArcDiagramV8),
		new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

	/// <summary>
	/// Computed output that only ChangeOuterArcEndAngle sets, in the same 0 to 360 degree range as
	/// the inner angle.
	/// </summary>
	public static readonly DependencyProperty OuterEndArcAngleProperty = DependencyProperty.Register(
		"OuterEndArcAngle", typeof(double), typeof(ArcDiagramV8),
		new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

	public static readonly DependencyProperty BorderArcForegroundProperty =
		DependencyProperty.Register("BorderArcForeground", typeof(Brush), typeof(ArcDiagramV8),
			new PropertyMetadata(new SolidColorBrush(Color.FromRgb(142, 192, 69))));

	public static readonly DependencyProperty BorderArcBackgroundProperty =
		DependencyProperty.Register("BorderArcBackground", typeof(Brush), typeof(ArcDiagramV8),
			new PropertyMetadata(new SolidColorBrush(Color.FromRgb(142, 192, 69))));

	/// <summary>
	///     Gets or sets a value indicating whether a fill will be shown when the minimum value is set.
	/// </summary>
	/// <value>
	///     The default is <c>false</c>.
	/// </value>
	public static readonly DependencyProperty ShowFillOnMinimumProperty = DependencyProperty.Register(
		"ShowFillOnMinimum", typeof(bool), typeof(ArcDiagramV8), new PropertyMetadata(false));

	/// <summary>
	///     Determines the maximum value of the inner arc.
	/// </summary>
	public double InnerMaxValue
	{
		get => (double)GetValue(InnerMaxValueProperty);
		set => this.SetValue(InnerMaxValueProperty, value);
	}

	/// <summary>
	///     Determines the actual value.
	/// </summary>
	public double InnerValue
	{
		get => (double)GetValue(InnerValueProperty);
		set => SetValue(InnerValueProperty, value);
	}

	/// <summary>
	///     Determines the maximum value of the outer arc.
	/// </summary>
	public double OuterMaxValue
	{
		get => (double)GetValue(OuterMaxValueProperty);
		set => this.SetValue(OuterMaxValueProperty, value);
	}

	/// <summary>
	///     Determines the actual value.
	/// </summary>
	public double OuterValue
	{
		get => (double)GetValue(OuterValueProperty);
		set => this.SetValue(OuterValueProperty, value);
	}

	private static void OnInnerValueChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs args)
	{
		var arc = d as ArcDiagramV8;
		if (arc == null)
		{
			return;
		}

		ChangeInnerArcEndAngle(arc);
	}

	private static void OnOuterValueChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs args)
	{
		var arc = d as ArcDiagramV8;
		if (arc == null)
		{
			return;
		}

		ChangeOuterArcEndAngle(arc);
	}

	/// <summary>
	/// The value is clamped before the angle is recomputed. Setting InnerValue already redraws, but
	/// the call at the end is still needed when the value stays the same and only the scale
	/// changes.
	/// </summary>
	private static void OnInnerMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
	{
		var arc = d as ArcDiagramV8;
		if (arc == null)
		{
			return;
		}

		var maximum = (double)args.NewValue;
		if (maximum < arc.InnerValue)
		{
			arc.InnerValue = maximum;
		}

		ChangeInnerArcEndAngle(arc);
	}

	/// <summary>
	/// Same steps as the inner ring: clamp OuterValue to the new maximum, then recompute the angle
	/// against the new scale.
	/// </summary>
	private static void OnOuterMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
	{
		var arc = d as ArcDiagramV8;
		if (arc == null)
		{
			return;
		}

		var maximum = (double)args.NewValue;
		if (maximum < arc.OuterValue)
		{
			arc.OuterValue = maximum;
		}

		ChangeOuterArcEndAngle(arc);
	}

	/// <summary>
	/// Runs before the value is stored, so callbacks and bindings only ever see a value inside the
	/// current bounds.
	/// </summary>
	private static object CoerceInnerValue(DependencyObject element, object baseValue)
	{
		var arc = (ArcDiagramV8)element;
		var value = (double)baseValue;

		arc.CoerceInnerValueToBounds(ref value);

		return value;
	}

	private static object CoerceOuterValue(DependencyObject element, object baseValue)
	{
		var arc = (ArcDiagramV8)element;
		var value = (double)baseValue;

		arc.CoerceOuterValueToBounds(ref value);

		return value;
	}

	private static void ChangeInnerArcEndAngle(ArcDiagramV8 arc)
	{
		// Fraction of a full turn, for example maximum 100 and value 25 give 360 / 100 * 25 = 90
		// degrees. With a maximum of 0 the value is coerced to 0, and 360 / 0 * 0 is NaN, which is
		// drawn as 0 here.
		var angle = 360.0 / arc.InnerMaxValue * arc.InnerValue;
		if (double.IsNaN(angle) || angle < 0)
		{
			angle = 0;
		}

		arc.InnerEndArcAngle = angle;
	}

	private static void ChangeOuterArcEndAngle(ArcDiagramV8 arc)
	{
		// Same mapping as the inner ring, for example maximum 40 and value 10 give 90 degrees.
		var angle = 360.0 / arc.OuterMaxValue * arc.OuterValue;
		if (double.IsNaN(angle) || angle < 0)
		{
			angle = 0;
		}

		arc.OuterEndArcAngle = angle;
	}

	/// <summary>
	/// Negative values become 0, and values above the current maximum become that maximum.
	/// </summary>
	private void CoerceInnerValueToBounds(ref double value)
	{
		if (value < 0)
		{
			value = 0;
		}
		else if (value > InnerMaxValue)
		{
			value = InnerMaxValue;
		}
	}

	private void CoerceOuterValueToBounds(ref double value)
	{
		if (value < 0)
		{
			value = 0;
		}
		else if (value > OuterMaxValue)
		{
			value = OuterMaxValue;
		}
	}

	/// <summary>
	///     This property defines the background property of the inner arc component of the arc diagram control.
	/// </summary>
	/// <value>
	///     This property takes a <seealso cref="Brush" /> object. Specifies the color of the inner background arc. Default
	///     value for the <seealso cref="InnerArcBackground" /> is a <seealso cref="SolidColorBrush" /> of color #FFD6DBDD.
	/// </value>
	[Bindable(true)]
	[Category("Appearance")]
	public Brush InnerArcBackground
	{
		get => (Brush)GetValue(InnerArcBackgroundProperty);
		set => this.SetValue(InnerArcBackgroundProperty, value);
	}

	/// <summary>
	///     This property defines the background property of the outer arc component of the arc diagram control.
	/// </summary>
	/// <value>
	///     This property takes a <seealso cref="Brush" /> object. Specifies the color of the outer background arc. Default
	///     value for the <seealso cref="OuterArcBackground" /> is a <seealso cref="SolidColorBrush" /> of color #FFD6DBDD.
	/// </value>
	[Bindable(true)]
	[Category("Appearance")]
	public Brush OuterArcBackground
	{
		get => (Brush)GetValue(OuterArcBackgroundProperty);
		set => this.SetValue(OuterArcBackgroundProperty, value);
	}

	/// <summary>
	///     This property defines the background inner arc color that goes inside the arc.
	/// </summary>
	/// <value>
	///     This property takes a <seealso cref="Brush" /> object. Specifies the color of the dial arc. Default value for
	///     the <seealso cref="InnerArcFill" /> is a <seealso cref="SolidColorBrush" /> of color #FF8EC045.
	/// </value>
	[Bindable(true)]
	[Category("Appearance")]
	public Brush InnerArcFill
	{
		get => (Brush)GetValue(InnerArcFillProperty);
		set => this.SetValue(InnerArcFillProperty, value);
	}

	/// <summary>
	///     This property defines the background outer arc color that goes inside the arc.
	/// </summary>
	/// <value>
	///     This property takes a <seealso cref="Brush" /> object. Specifies the color of the dial arc. Default value for
	///     the <seealso cref="OuterArcFill" /> is a <seealso cref="SolidColorBrush" /> of color #FF8EC045.
	/// </value>
	[Bindable(true)]
	[Category("Appearance")]
	public Brush OuterArcFill
	{
		get => (Brush)GetValue(OuterArcFillProperty);
		set => this.SetValue(OuterArcFillProperty, value);
	}

	/// <summary>
	///     Determines the arc angle taken of the inner arc.
	/// </summary>
	public double InnerEndArcAngle
	{
		get => (double)GetValue(InnerEndArcAngleProperty);
		private set => this.SetValue(InnerEndArcAngleProperty, value);
	}

	/// <summary>
	///     Determines the arc angle taken of the outer arc.
	/// </summary>
	public double OuterEndArcAngle
	{
		get => (double)GetValue(OuterEndArcAngleProperty);
		private set => this.SetValue(OuterEndArcAngleProperty, value);
	}

	/// <summary>
	///     This property defines the border color of the arc diagram control.
	/// </summary>
	/// <value>
	///     This property takes a <seealso cref="Brush" /> object. Specifies the border color of the dial arc. Default
	///     value for the <seealso cref="BorderArcForeground" /> is a <seealso cref="SolidColorBrush" /> of color #FF8EC045.
	/// </value>
	[Bindable(true)]
	[Category("Appearance")]
	public Brush BorderArcForeground
	{
		get => (Brush)GetValue(BorderArcForegroundProperty);
		set => this.SetValue(BorderArcForegroundProperty, value);
	}

	/// <summary>
	///     This property defines the background border color of the arc diagram control.
	/// </summary>
	/// <value>
	///     This property takes a <seealso cref="Brush" /> object. Specifies the background color of the dial arc. Default value
	///     for the <seealso cref="BorderArcBackground" /> is a <seealso cref="SolidColorBrush" /> of color #FF8EC045.
	/// </value>
	[Bindable(true)]
	[Category("Appearance")]
	public Brush BorderArcBackground
	{
		get => (Brush)GetValue(BorderArcBackgroundProperty);
		set => this.SetValue(BorderArcBackgroundProperty, value);
	}

	public bool ShowFillOnMinimum
	{
		get => (bool)GetValue(ShowFillOnMinimumProperty);
		set => this.SetValue(ShowFillOnMinimumProperty, value);
	}

	/// <summary>
	/// Points the default style key at this type, so the theme style keyed by ArcDiagramV8 is used
	/// instead of the ContentPresenter one.
	/// </summary>
	static ArcDiagramV8()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(ArcDiagramV8),
			new FrameworkPropertyMetadata(typeof(ArcDiagramV8)));
	}
}
