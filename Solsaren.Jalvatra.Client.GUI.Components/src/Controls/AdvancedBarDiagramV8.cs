/*
 * Draws four horizontal bars whose widths are proportional to four numeric values that share one
 * maximum, sized against a background border taken from the control template. Each value is
 * clamped to the range 0 to MaxValue when it is set. Any change to a value, to MaxValue or to the
 * background's width recomputes all four bar widths. The template parts are looked up in
 * OnApplyTemplate, and width calculation is skipped for any bar whose border, or the background,
 * has not been found. Clamping reads MaxValue at the moment a value is set, so MaxValue must be
 * set before the values to keep larger values from being cut to the default of 100.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls;

[ TemplatePart( Name = "PART_BarBackground", Type = typeof( Border ) ) ]
[ TemplatePart( Name = "PART_AvailableBarForeground", Type = typeof( Border ) ) ]
[ TemplatePart( Name = "PART_BusyBarForeground", Type = typeof( Border ) ) ]
[ TemplatePart( Name = "PART_AwayBarForeground", Type = typeof( Border ) ) ]
[ TemplatePart( Name = "PART_OfflineBarForeground", Type = typeof( Border ) ) ]
public class AdvancedBarDiagramV8 : Control
{
    #region protected members

    /// <summary>
    /// Template parts found in OnApplyTemplate. Each stays null until a matching Border is found,
    /// and the width methods skip any bar whose own border or the background border is null.
    /// </summary>
    protected Border BarBackgroundBorder;
    protected Border AvailableBarForegroundBorder;
    protected Border BusyBarForegroundBorder;
    protected Border AwayBarForegroundBorder;
    protected Border OfflineBarForegroundBorder;

    #endregion

    #region properties

    /// <summary>
    /// Defaults to an empty string; no calculation in this class reads it.
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register
    (
        "Title", typeof( string ), typeof( AdvancedBarDiagramV8 ),
        new PropertyMetadata( "" )
    );

    public string Title
    {
        get => ( string ) GetValue( TitleProperty );
        set => SetValue( TitleProperty, value );
    }

    /// <summary>
    /// The default maximum is 100. A change runs OnMaxValueChanged, which clamps the four values
    /// down and redraws the bars.
    /// </summary>
    public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register
    (
        "MaxValue", typeof( double ), typeof( AdvancedBarDiagramV8 ),
        new FrameworkPropertyMetadata( 100.0,
            OnMaxValueChanged
        )
    );

    public double MaxValue
    {
        get => ( double ) GetValue( MaxValueProperty );
        set => SetValue( MaxValueProperty, value );
    }

    /// <summary>
    /// Lowering MaxValue pulls AvailableValue, BusyValue, AwayValue and OfflineValue down to the new
    /// maximum when they are above it.
    /// </summary>
    private static void OnMaxValueChanged( DependencyObject d, DependencyPropertyChangedEventArgs args )
    {
        if ( d is not AdvancedBarDiagramV8 advancedBarDiagramV8 )
        {
	        return;
        }

        // Each value above the new maximum is set to it, and values at or below it are left alone.
        // For example, lowering MaxValue from 100 to 40 turns a BusyValue of 60 into 40 and leaves
        // an AwayValue of 30 unchanged. The old value is overwritten, so raising MaxValue again
        // does not bring back 60.
        double newValue = ( double ) args.NewValue;

        if ( newValue < advancedBarDiagramV8.AvailableValue )
        {
	        advancedBarDiagramV8.AvailableValue = newValue;
        }

        if ( newValue < advancedBarDiagramV8.BusyValue )
        {
	        advancedBarDiagramV8.BusyValue = newValue;
        }

        if ( newValue < advancedBarDiagramV8.AwayValue )
        {
	        advancedBarDiagramV8.AwayValue = newValue;
        }

        if ( newValue < advancedBarDiagramV8.OfflineValue )
        {
	        advancedBarDiagramV8.OfflineValue = newValue;
        }

        // Each value set above already redraws through OnValueChanged. This call covers a rising
        // maximum, or one with no value above it: no value changes, yet every width must shrink or
        // grow because each value is now a different share of the maximum.
        advancedBarDiagramV8.CalculatesBarsWidth();
    }

    /// <summary>
    /// Defaults to 0, and bindings are two-way unless they say otherwise. Every set passes through
    /// CoerceValue before OnValueChanged sees it. BusyValue, AwayValue and OfflineValue below are
    /// registered the same way.
    /// </summary>
    public static readonly DependencyProperty AvailableValueProperty = DependencyProperty.Register
    (
        "AvailableValue", typeof( double ), typeof( AdvancedBarDiagramV8 ),
        new FrameworkPropertyMetadata( 0.0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged,
                CoerceValue
            )
    );

    public double AvailableValue
    {
        get => ( double ) GetValue( AvailableValueProperty );
        set => SetValue( AvailableValueProperty, value );
    }

    public static readonly DependencyProperty BusyValueProperty = DependencyProperty.Register
    (
        "BusyValue", typeof( double ), typeof( AdvancedBarDiagramV8 ),
        new FrameworkPropertyMetadata( 0.0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged,
                CoerceValue
            )
    );

    public double BusyValue
    {
        get => ( double ) GetValue( BusyValueProperty );
        set => SetValue( BusyValueProperty, value );
    }

    public static readonly DependencyProperty AwayValueProperty = DependencyProperty.Register
    (
        "AwayValue", typeof( double ), typeof( AdvancedBarDiagramV8 ),
        new FrameworkPropertyMetadata( 0.0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged,
                CoerceValue
            )
    );

    public double AwayValue
    {
        get => ( double ) GetValue( AwayValueProperty );
        set => SetValue( AwayValueProperty, value );
    }

    public static readonly DependencyProperty OfflineValueProperty = DependencyProperty.Register
    (
        "OfflineValue", typeof( double ), typeof( AdvancedBarDiagramV8 ),
        new FrameworkPropertyMetadata( 0.0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged,
                CoerceValue
            )
    );

    public double OfflineValue
    {
        get => ( double ) GetValue( OfflineValueProperty );
        set => SetValue( OfflineValueProperty, value );
    }

    /// <summary>
    /// Shared change callback for all four values. It redraws every bar, not only the one whose
    /// value changed.
    /// </summary>
    private static void OnValueChanged( DependencyObject d, DependencyPropertyChangedEventArgs args )
    {
        if ( d is not AdvancedBarDiagramV8 advancedBarDiagramV8 )
        {
	        return;
        }

        advancedBarDiagramV8.CalculatesBarsWidth();
    }

    /// <summary>
    /// Shared coercion for all four values. The cast holds because this callback is only registered
    /// on properties owned by this type.
    /// </summary>
    private static object CoerceValue( DependencyObject element, object baseValue )
    {
        AdvancedBarDiagramV8 advancedBarDiagram = ( AdvancedBarDiagramV8 ) element;
        double value = ( double ) baseValue;
        advancedBarDiagram.CoerceValueToBounds( ref value );

        return value;
    }

    /// <summary>
    /// Clamps to the range 0 to MaxValue using the current MaxValue. With MaxValue 100, -5 becomes
    /// 0, 150 becomes 100 and 42 stays 42. Nothing re-runs this when MaxValue later rises, so an
    /// earlier clamped value stays at the old maximum.
    /// </summary>
    private void CoerceValueToBounds( ref double value )
    {
        if ( value < 0 )
        {
	        value = 0;
        }
        else if ( value > MaxValue )
        {
	        value = MaxValue;
        }
    }

    /// <summary>
    /// Each default brush is created once and shared by every control that does not set its own
    /// brush.
    /// </summary>
    public static readonly DependencyProperty BarBackgroundProperty = DependencyProperty.Register
    (
        "BarBackground", typeof( Brush ), typeof( AdvancedBarDiagramV8 ),
        new PropertyMetadata( new SolidColorBrush( Color.FromRgb( 214,
            219,
            221
        ) ) )
    );

    [ Bindable( true ) ]
    [ Category( "Appearance" ) ]
    public Brush BarBackground
    {
        get => ( Brush ) GetValue( BarBackgroundProperty );
        set => SetValue( BarBackgroundProperty, value );
    }

    public static readonly DependencyProperty BarHidingBorderBrushProperty = DependencyProperty.Register
    (
        "BarHidingBorderBrush", typeof( Brush ), typeof( AdvancedBarDiagramV8 ),
        new PropertyMetadata( new SolidColorBrush( Color.FromRgb( 214,
            219,
            221
        ) ) )
    );

    [ Bindable( true ) ]
    [ Category( "Appearance" ) ]
    public Brush BarHidingBorderBrush
    {
        get => ( Brush ) GetValue( BarHidingBorderBrushProperty );
        set => SetValue( BarHidingBorderBrushProperty, value );
    }

    /// <summary>
    /// All four fill brushes default to the same color, so the bars only look different when their
    /// fills are set.
    /// </summary>
    public static readonly DependencyProperty AvailableBarFillProperty = DependencyProperty.Register
    (
        "AvailableBarFill", typeof( Brush ), typeof( AdvancedBarDiagramV8 ),
        new PropertyMetadata( new SolidColorBrush( Color.FromRgb( 142,
            192,
            69
        ) ) )
    );

    [ Bindable( true ) ]
    [ Category( "Appearance" ) ]
    public Brush AvailableBarFill
    {
        get => ( Brush ) GetValue( AvailableBarFillProperty );
        set => SetValue( AvailableBarFillProperty, value );
    }

    public static readonly DependencyProperty BusyBarFillProperty = DependencyProperty.Register
    (
        "BusyBarFill", typeof( Brush ), typeof( AdvancedBarDiagramV8 ),
        new PropertyMetadata( new SolidColorBrush( Color.FromRgb( 142,
            192,
            69
        ) ) )
    );

    [ Bindable( true ) ]
    [ Category( "Appearance" ) ]
    public Brush BusyBarFill
    {
        get => ( Brush ) GetValue( BusyBarFillProperty );
        set => SetValue( BusyBarFillProperty, value );
    }

    public static readonly DependencyProperty AwayBarFillProperty = DependencyProperty.Register
    (
        "AwayBarFill", typeof( Brush ), typeof( AdvancedBarDiagramV8 ),
        new PropertyMetadata( new SolidColorBrush( Color.FromRgb( 142,
            192,
            69
        ) ) )
    );

    [ Bindable( true ) ]
    [ Category( "Appearance" ) ]
    public Brush AwayBarFill
    {
        get => ( Brush ) GetValue( AwayBarFillProperty );
        set => SetValue( AwayBarFillProperty, value );
    }

    public static readonly DependencyProperty OfflineBarFillProperty = DependencyProperty.Register
    (
        "OfflineBarFill", typeof( Brush ), typeof( AdvancedBarDiagramV8 ),
        new PropertyMetadata( new SolidColorBrush( Color.FromRgb( 142,
            192,
            69
        ) ) )
    );

    [ Bindable( true ) ]
    [ Category( "Appearance" ) ]
    public Brush OfflineBarFill
    {
        get => ( Brush ) GetValue( OfflineBarFillProperty );
        set => SetValue( OfflineBarFillProperty, value );
    }

    /// <summary>
    /// The default style is read from the application resources once, when the type's static fields
    /// initialize. Replacing that resource afterwards does not change the default.
    /// </summary>
    public static readonly DependencyProperty TextStyleProperty = DependencyProperty.Register
    (
        "TextStyle", typeof( Style ), typeof( AdvancedBarDiagramV8 ),
        new PropertyMetadata( ( Style ) Application.Current.Resources[ "BarDiagramTextStyle" ] )
    );

    public Style TextStyle
    {
        get => ( Style ) GetValue( TextStyleProperty );
        set => SetValue( TextStyleProperty, value );
    }

    #endregion

    /// <summary>
    /// Makes the control look up its default style, and with it the template holding the PART_
    /// borders, under its own type key.
    /// </summary>
    static AdvancedBarDiagramV8()
    {
        DefaultStyleKeyProperty.OverrideMetadata
        (
            typeof( AdvancedBarDiagramV8 ),
            new FrameworkPropertyMetadata( typeof( AdvancedBarDiagramV8 ) )
        );
    }

    /// <summary>
    /// No widths are computed here. The bars get their first widths when the background border's
    /// SizeChanged fires on its first layout with a nonzero width.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        AttachToVisualTree();
    }

    /// <summary>
    /// Only width changes matter, because bar widths scale with the background's ActualWidth alone.
    /// A change in height only returns early.
    /// </summary>
    private void BarBackgroundBorderOnSizeChanged( object sender, SizeChangedEventArgs args )
    {
        if ( args.NewSize.Width == args.PreviousSize.Width )
        {
	        return;
        }

        CalculatesBarsWidth();
    }

    /// <summary>
    /// The background must be attached for any bar to get a width, because every width calculation
    /// scales from its ActualWidth. The foreground parts only need to be stored.
    /// </summary>
    private void AttachToVisualTree()
    {
        AttachBackgoundBar();

        AttachAvailableForegroundBar();
        AttachBusyAvailableForegroundBar();
        AttachAwayAvailableForegroundBar();
        AttachOfflineAvailableForegroundBar();
    }

    /// <summary>
    /// Subscribes to SizeChanged so that the bar widths follow resizes of the background.
    /// </summary>
    private void AttachBackgoundBar()
    {
        if ( GetTemplateChild( "PART_BarBackground" ) is not Border part )
        {
	        return;
        }

        BarBackgroundBorder = part;
        BarBackgroundBorder.SizeChanged += BarBackgroundBorderOnSizeChanged;
    }

    private void AttachAvailableForegroundBar()
    {
        if ( GetTemplateChild( "PART_AvailableBarForeground" ) is not Border part )
        {
	        return;
        }

        AvailableBarForegroundBorder = part;
    }

    private void AttachBusyAvailableForegroundBar()
    {
        if ( GetTemplateChild( "PART_BusyBarForeground" ) is not Border part )
        {
	        return;
        }

        BusyBarForegroundBorder = part;
    }

    private void AttachAwayAvailableForegroundBar()
    {
        if ( GetTemplateChild( "PART_AwayBarForeground" ) is not Border part )
        {
	        return;
        }

        AwayBarForegroundBorder = part;
    }

    private void AttachOfflineAvailableForegroundBar()
    {
        if ( GetTemplateChild( "PART_OfflineBarForeground" ) is not Border part )
        {
	        return;
        }

        OfflineBarForegroundBorder = part;
    }

    /// <summary>
    /// Runs on every change to a value, the maximum or the background width. Each step returns on
    /// its own when its border is missing, so one missing part does not stop the others.
    /// </summary>
    private void CalculatesBarsWidth()
    {
        CalculateAvailableBarWidth();
        CalculateBusyBarWidth();
        CalculateAwayBarWidth();
        CalculateOfflineBarWidth();
    }

    private void CalculateAvailableBarWidth()
    {
        if ( BarBackgroundBorder == null || AvailableBarForegroundBorder == null )
        {
	        return;
        }

        // Scales the value to the background's pixel width. With ActualWidth 200 and MaxValue 100,
        // an AvailableValue of 25 gives 200 / 100 * 25 = 50. A value equal to MaxValue fills the
        // whole background width.
        double width = BarBackgroundBorder.ActualWidth / MaxValue * AvailableValue;
        AvailableBarForegroundBorder.Width = width;
    }

    private void CalculateBusyBarWidth()
    {
        if ( BarBackgroundBorder == null || BusyBarForegroundBorder == null )
        {
	        return;
        }

        // Same scaling as the Available bar, using BusyValue.
        double width = BarBackgroundBorder.ActualWidth / MaxValue * BusyValue;
        BusyBarForegroundBorder.Width = width;
    }

    private void CalculateAwayBarWidth()
    {
        if ( BarBackgroundBorder == null || AwayBarForegroundBorder == null )
        {
	        return;
        }

        // Same scaling as the Available bar, using AwayValue.
        double width = BarBackgroundBorder.ActualWidth / MaxValue * AwayValue;
        AwayBarForegroundBorder.Width = width;
    }

    private void CalculateOfflineBarWidth()
    {
        if ( BarBackgroundBorder == null || OfflineBarForegroundBorder == null )
        {
	        return;
        }

        // Same scaling as the Available bar, using OfflineValue.
        double width = BarBackgroundBorder.ActualWidth / MaxValue * OfflineValue;
        OfflineBarForegroundBorder.Width = width;
    }
}
