using System.Windows.Input;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Interfaces;

/// <summary>
/// Exposes a command and its parameter for a binding to invoke.
/// </summary>
public interface IAction
{
    /// <summary>
    /// Gets the command.
    /// </summary>
    ICommand Command { get; }

    /// <summary>
    /// Gets the command parameter.
    /// </summary>
    /// <value>The command parameter.</value>
    object CommandParameter { get; }
}
