/*
 * Makes a TextBox put its caret after the last character when it loads and whenever it gets focus,
 * and select all of its text on a double-click. If the element is not a TextBox, nothing is
 * attached.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Behaviors;

public class FocusTextBoxBehavior : Behavior<FrameworkElement>
{
    private TextBox _textBox;

    protected override void OnAttached()
    {
        base.OnAttached();
        if (AssociatedObject is not TextBox textBox)
        {
            return;
        }

        _textBox = textBox;
        _textBox.Loaded += OnTextBoxCaret;
        _textBox.MouseDoubleClick += OnTextBoxMouseDoubleClick;
        _textBox.GotFocus += OnTextBoxCaret;
    }

    private void OnTextBoxMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        ((TextBox)sender).SelectAll();
    }

    private void OnTextBoxCaret(object sender, RoutedEventArgs routedEventArgs)
    {
        // For the text "abc", Length 3 puts the caret after the "c".
        _textBox.CaretIndex = _textBox.Text.Length;
    }
}
