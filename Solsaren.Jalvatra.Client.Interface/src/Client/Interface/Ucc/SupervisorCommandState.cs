/*
 * Supervisor modes a command can carry; Unknown is the enum's zero default.
 */
namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public enum SupervisorCommandState
    {
        Unknown,
        Listen,
        Whisper,
        Speak,
        TakeOver
    }
}
