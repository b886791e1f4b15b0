using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Snapper.Messages;
using Xunit;

namespace Snapper.Tests.Contracts
{
    /// <summary>
    /// The header notification list shows a message whose action is Add; the senders use the
    /// default action, None or AddMessage for a new notice.
    /// </summary>
    public class NotificationTests
    {
        [Fact]
        public void A_new_notice_is_added_whatever_action_the_sender_names()
        {
            Assert.Equal(ChangeActionType.Add, new HeaderNotificationMessage(NotificationType.Warning, "text").Action);
            Assert.Equal(ChangeActionType.Add, new HeaderNotificationMessage(NotificationType.Error, "text", ChangeActionType.None).Action);
            Assert.Equal(ChangeActionType.Add, new HeaderNotificationMessage(NotificationType.Warning, "text", ChangeActionType.AddMessage).Action);
            Assert.NotEqual(ChangeActionType.Add, new HeaderNotificationMessage(NotificationType.Warning, "text", ChangeActionType.ClearAll).Action);
        }
    }
}
