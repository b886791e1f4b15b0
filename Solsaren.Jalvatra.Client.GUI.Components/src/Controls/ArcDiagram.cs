/*
 * Turns a value between 0 and MaxValue into an arc end angle in degrees and publishes it as
 * EndArcAngle for binding. Value is clamped to that range when it is set, and lowering MaxValue
 * pulls Value down to it. Any change to either property recomputes the angle, so the arc makes a
 * full circle when Value equals MaxValue. Only this class can set EndArcAngle.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls;

public class ArcDiagram : ContentPresenter
{
    #region properties

    /// <summary>
    /// The default maximum is 100. A change runs OnMaxValueChanged.
    /// </summary>
    public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register
    (
        "MaxValue", typeof( double ), typeof( ArcDiagram ),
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
    /// Defaults to 0 and binds two-way by default. Every set is clamped by CoerceValue, which reads
    /// MaxValue at that moment, so a value set before MaxValue is raised stays cut to the old
    /// maximum.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register
        (
            "Value", typeof( double ), typeof( ArcDiagram ),

            new FrameworkPropertyMetadata( new Double(),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnValueChanged,
                    CoerceValue
                )
        );

    public double Value
    {
        get => ( double ) GetValue( ValueProperty );
        set => SetValue( ValueProperty, value );
    }

    private static void OnValueChanged( DependencyObject d, DependencyPropertyChangedEventArgs args )
    {
        if ( d is not ArcDiagram arcDiagram )
        {
	        return;
        }

        ChangeArcEndAngle( arcDiagram );
    }

    /// <summary>
    /// When the maximum drops below Value, Value is set to it, and that already recomputes the
    /// angle through OnValueChanged. The final call covers a rising maximum, where Value stays put
    /// and the angle shrinks. For example, a Value of 50 goes from 180 degrees at MaxValue 100 to
    /// 90 degrees at MaxValue 200.
    /// </summary>
    private static void OnMaxValueChanged( DependencyObject d, DependencyPropertyChangedEventArgs args )
    {
        if ( d is not ArcDiagram arcDiagram )
        {
	        return;
        }

        var newValue = ( double ) args.NewValue;

        if ( newValue < arcDiagram.Value )
        {
	        arcDiagram.Value = newValue;
        }

        ChangeArcEndAngle( arcDiagram );
    }

    private static object CoerceValue( DependencyObject element, object baseValue )
    {
        var arcDiagram = ( ArcDiagram ) element;
        var value = ( double ) baseValue;
        arcDiagram.CoerceValueToBounds( ref value );

        return value;
    }

    /// <summary>
    /// Clamps to the range 0 to MaxValue. With MaxValue 100, -10 becomes 0 and 120 becomes 100.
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

    private static void ChangeArcEndAngle( ArcDiagram arc )
    {
        // Maps Value onto a full turn. MaxValue 100 and Value 25 give 360 / 100 * 25 = 90 degrees.
        double endAngle = 360.0 / arc.MaxValue * arc.Value;

        // With MaxValue and Value both 0, the result is 360 / 0 * 0, infinity times zero, which is
        // NaN. This check turns that case, and any negative result, into 0.
        if ( double.IsNaN( endAngle ) || endAngle < 0 )
        {
	        endAngle = 0;
        }

        arc.EndArcAngle = endAngle;
    }

    public static readonly DependencyProperty ArcBackgroundProperty = DependencyProperty.Register
    (
        "ArcBackground", typeof( Brush ), typeof( ArcDiagram ),
        new PropertyMetadata( new SolidColorBrush( Color.FromRgb( 214,
            219,
            221
        ) ) )
    );

    [ Bindable( true ) ]
    [ Category( "Appearance" ) ]
    public Brush ArcBackground
    {
        get => ( Brush ) GetValue( ArcBackgroundProperty );
        set => SetValue( ArcBackgroundProperty, value );
    }

    public static readonly DependencyProperty ArcFillProperty = DependencyProperty.Register
    (
        "ArcFill", typeof( Brush ), typeof( ArcDiagram ),
        new PropertyMetadata( new SolidColorBrush( Color.FromRgb( 142,
            192,
            69
        ) ) )
    );

    [ Bindable( true ) ]
    [ Category( "Appearance" ) ]
    public Brush ArcFill
    {
        get => ( Brush ) GetValue( ArcFillProperty );
        set => SetValue( ArcFillProperty, value );
    }

    /// <summary>
    /// Written only by ChangeArcEndAngle through the private setter, in degrees, and reaching 360
    /// when Value equals MaxValue.
    /// </summary>
    public static readonly DependencyProperty EndArcAngleProperty =
        DependencyProperty.Register
        (
            "EndArcAngle", typeof( double ), typeof( ArcDiagram ),
            new FrameworkPropertyMetadata( new Double(),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
            )
        );

    public double EndArcAngle
    {
        get => ( double ) GetValue( EndArcAngleProperty );
        private set => SetValue( EndArcAngleProperty, value );
    }

    public static readonly DependencyProperty ShowFillOnMinimumProperty = DependencyProperty.Register
    (
        "ShowFillOnMinimum", typeof( bool ), typeof( ArcDiagram ),
        new PropertyMetadata( false )
    );

    public bool ShowFillOnMinimum
    {
        get => ( bool ) GetValue( ShowFillOnMinimumProperty );
        set => SetValue( ShowFillOnMinimumProperty, value );
    }

    #endregion

    static ArcDiagram()
    {
        DefaultStyleKeyProperty.OverrideMetadata
        (
            typeof( ArcDiagram ),
            new FrameworkPropertyMetadata( typeof( ArcDiagram ) )
        );
    }
}
