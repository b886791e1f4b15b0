using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// NotificationDialog is a control representing an object that can be formatted by a notification type,
    /// and contains a header text and a list of buttons.
    /// </summary>
    public class NotificationDialog : ContentControl
    {
        /// <summary>
        /// Identifies the <see cref="Type"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register(
                "Type", typeof(NotificationType), typeof(NotificationDialog),
                new UIPropertyMetadata(NotificationType.Exception));

        /// <summary>
        /// Identifies the <see cref="Buttons"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonsProperty =
            DependencyProperty.Register(
                "Buttons", typeof(System.Collections.IList), typeof(NotificationDialog),
                new UIPropertyMetadata(new List<object>()));

        /// <summary>
        /// Identifies the <see cref="Header"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(
                "Header", typeof(string), typeof(NotificationDialog),
                new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the <see cref="HeaderStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderStyleProperty =
            DependencyProperty.Register(
                "HeaderStyle", typeof(Style), typeof(NotificationDialog),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="CornerRadius"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(
                "CornerRadius", typeof(CornerRadius), typeof(NotificationDialog),
                new UIPropertyMetadata(new CornerRadius(0d)));

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationDialog"/> class.
        /// </summary>
        public NotificationDialog()
        {
            SetCurrentValue(ButtonsProperty, new List<object>());
        }

        /// <summary>
        /// Gets or sets the type of the notification.
        /// </summary>
        /// <value>The type of the notification.</value>
        public NotificationType Type
        {
            // Bindings and XAML call SetValue and GetValue directly and skip these accessors, so
            // logic added to them will not run. The default type is Exception.
            get { return (NotificationType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the buttons which will be showed on the dialog.
        /// </summary>
        /// <value>The buttons.</value>
        public System.Collections.IList Buttons
        {
            // Any IList is accepted. Each dialog starts with its own empty List created in the
            // constructor.
            get { return (System.Collections.IList)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text which will be showed at the top of the notification dialog.
        /// </summary>
        /// <value>The header text.</value>
        public string Header
        {
            // Defaults to an empty string rather than null, so the header starts out blank.
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style of the header element.
        /// </summary>
        public Style HeaderStyle
        {
            // Null by default, which leaves the header element with whatever style it would get
            // otherwise.
            get { return (Style)GetValue(HeaderStyleProperty); }
            set { SetValue(HeaderStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CornerRadius of the inner dialog box.
        /// </summary>
        public CornerRadius CornerRadius
        {
            // Defaults to a uniform radius of zero, which gives square corners until a radius is
            // set.
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
