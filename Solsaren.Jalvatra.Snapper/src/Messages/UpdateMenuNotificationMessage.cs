/*
 * Message updating a menu entry's notification text for an OpenMenuOption.
 */
using Solsaren.Jalvatra.Snapper.Enum;

namespace Solsaren.Jalvatra.Snapper.Messages
{
    public class UpdateMenuNotificationMessage
    {
        public UpdateMenuNotificationMessage(OpenMenuOption option, string text)
        {
            Option = option;
            Text = text;
        }

        /// <summary>
        /// Chains to the two-argument constructor and then sets ItemName. Messages built with the
        /// shorter constructor have a null ItemName.
        /// </summary>
        public UpdateMenuNotificationMessage(OpenMenuOption option, string itemName, string text) : this(option, text)
        {
            ItemName = itemName;
        }

        #region Properties

        public OpenMenuOption Option { get; }

        public string? ItemName { get; }

        public string Text { get; }

        #endregion
    }
}
