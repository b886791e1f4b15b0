using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Plugin.TeamsPresence
{
    /// <summary>
    /// IMPresence represnets the presence and status code of the user  
    /// </summary>
    internal class IMPresence
    {
        /// <summary>
        /// Starts offline so a presence read before any successful query reports offline code 18000
        /// with an empty activity token.
        /// </summary>
        internal IMPresence()
        {
            SetOfflinePresence();
        }

        /// <summary>
        /// Presence with presence type
        /// </summary>
        internal Presence Presence { get; set; }
        /// <summary>
        /// Customized status code
        /// </summary>
        internal int Code { get; set; }
        /// <summary>
        /// Last user activity time
        /// </summary>
        internal string ActivityToken { get; set; }

        /// <summary>
        /// Set presence to offline
        /// </summary>
        internal void SetOfflinePresence()
        {
            // Offline uses code 18000, which lies outside every range ConvertToIMPresence maps, so
            // it can't be confused with a mapped state.
            Presence = Presence.Offline;
            Code = 18000;
            ActivityToken = string.Empty;
        }
    }
}
