using System.Windows;
using System.Windows.Input;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// The search box of SearchTextBoxV8 (its template, placeholder and clear button) that also
    /// hands the typed text on: Enter runs Command with this box as the target, so the command
    /// reaches the control that holds the box and bound it.
    /// </summary>
    public class SearchTextBox : SearchTextBoxV8
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(RoutedUICommand), typeof(SearchTextBox),
                new PropertyMetadata(null));

        public RoutedUICommand Command
        {
            get { return (RoutedUICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key != Key.Enter || Command == null || !Command.CanExecute(null, this))
            {
                return;
            }

            Command.Execute(null, this);
        }
    }
}
