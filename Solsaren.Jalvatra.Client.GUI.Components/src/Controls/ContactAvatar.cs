/*
 * Points the default style key at ContactAvatar itself, so WPF applies a theme style keyed to this
 * type.
 */
using System.Windows;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    public class ContactAvatar : ContactControlBase
    {
        static ContactAvatar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContactAvatar), new FrameworkPropertyMetadata(typeof(ContactAvatar)));
        }
    }
}
