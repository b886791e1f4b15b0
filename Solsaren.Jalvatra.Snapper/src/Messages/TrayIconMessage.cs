/*
 * Message carrying a tray icon command name and an optional parameter.
 */
namespace Solsaren.Jalvatra.Snapper.Messages;

public class TrayIconMessage
{
    public TrayIconMessage(string command, object? parameter = null)
    {
        Command = command;
        Parameter = parameter;
    }

    public string Command { get; set; }

    public object? Parameter { get; set; }
}
