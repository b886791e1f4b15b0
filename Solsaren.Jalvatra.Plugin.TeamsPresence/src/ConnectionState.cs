/*
 * Lists the three states an IM client connection can be in.
 */
namespace Solsaren.Jalvatra.Plugin.TeamsPresence
{
    internal enum ConnectionState
    {
        NotConnected,
        Connected,
        Disconnected
    }   
}
