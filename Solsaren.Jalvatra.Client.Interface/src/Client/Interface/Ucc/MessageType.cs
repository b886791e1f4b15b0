/*
 * The kind of a contact centre Message; Information is its only value.
 */
namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public enum MessageType
    {
        Information
    }
}
