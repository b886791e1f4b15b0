using System.Windows;
using System.Windows.Input;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// Provides controls for the control area of Jalvatra workspace window.
    /// </summary>
    public class ConversationControls : ConversationControlBase
    {
        /// <summary>
        /// Identifies the <see cref="CallCommand"/> property.
        /// </summary>
        public static readonly DependencyProperty CallCommandProperty =
            DependencyProperty.Register("CallCommand", typeof(ICommand), typeof(ConversationControls), new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="HangupCommand"/> property.
        /// </summary>
        public static readonly DependencyProperty HangupCommandProperty =
            DependencyProperty.Register("HangupCommand", typeof(ICommand), typeof(ConversationControls), new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="TransferCommand"/> property.
        /// </summary>
        public static readonly DependencyProperty TransferCommandProperty =
            DependencyProperty.Register("TransferCommand", typeof(ICommand), typeof(ConversationControls), new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="IsDisconnectFirst"/> property.
        /// </summary>
        public static readonly DependencyProperty IsDisconnectFirstProperty =
            DependencyProperty.Register("IsDisconnectFirst", typeof(bool), typeof(ConversationControls), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsOnhold"/> property.
        /// </summary>
        public static readonly DependencyProperty IsOnholdProperty =
            DependencyProperty.Register("IsOnhold", typeof(bool), typeof(ConversationControls), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsTransferSelected"/> property.
        /// </summary>
        public static readonly DependencyProperty IsTransferSelectedProperty =
            DependencyProperty.Register("IsTransferSelected", typeof(bool), typeof(ConversationControls), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsTransferring"/> property.
        /// </summary>
        public static readonly DependencyProperty IsTransferringProperty =
            DependencyProperty.Register("IsTransferring", typeof(bool), typeof(ConversationControls), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the call command.
        /// </summary>
        /// <value>
        /// The call command.
        /// </value>
        public ICommand CallCommand
        {
            // No default command is registered, so the value is null until one is bound. Buttons
            // bound to it then have no command to run.
            get { return (ICommand)GetValue(CallCommandProperty); }
            set { SetValue(CallCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the hangup command.
        /// </summary>
        /// <value>
        /// The hangup command.
        /// </value>
        public ICommand HangupCommand
        {
            // Null by default, like the other commands here. Bindings bypass this setter.
            get { return (ICommand)GetValue(HangupCommandProperty); }
            set { SetValue(HangupCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the transfer command.
        /// </summary>
        /// <value>
        /// The transfer command.
        /// </value>
        public ICommand TransferCommand
        {
            // Null by default. The transfer state is kept in IsTransferSelected and
            // IsTransferring, separately from this command.
            get { return (ICommand)GetValue(TransferCommandProperty); }
            set { SetValue(TransferCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether hang up is first disconnect.
        /// </summary>
        /// <value>
        /// <c>true</c> if hang up is first disconnect; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisconnectFirst
        {
            // Defaults to false. It is only a flag held on the control; any effect comes from
            // whatever binds or styles on it.
            get { return (bool)GetValue(IsDisconnectFirstProperty); }
            set { SetValue(IsDisconnectFirstProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the connection is onhold.
        /// </summary>
        /// <value>
        ///   <c>true</c> if connection is onhold; otherwise, <c>false</c>.
        /// </value>
        public bool IsOnhold
        {
            // Defaults to false. This is separate from HoldButton.IsOnhold, so the two values stay
            // in step only through a binding.
            get { return (bool)GetValue(IsOnholdProperty); }
            set { SetValue(IsOnholdProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether transfer is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if transfer is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsTransferSelected
        {
            // Defaults to false. It is kept apart from IsTransferring so a template can style the
            // selected and in-progress states differently.
            get { return (bool)GetValue(IsTransferSelectedProperty); }
            set { SetValue(IsTransferSelectedProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is transferring.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is transferring; otherwise, <c>false</c>.
        /// </value>
        public bool IsTransferring
        {
            // Defaults to false. It is a separate property from TransferButton.IsTransferring and
            // is linked only by binding.
            get { return (bool)GetValue(IsTransferringProperty); }
            set { SetValue(IsTransferringProperty, value); }
        }

        /// <summary>
        /// Initializes the <see cref="ConversationControls"/> class.
        /// </summary>
        static ConversationControls()
        {
            // This overrides the style key inherited from ConversationControlBase, so a style
            // keyed on ConversationControls must exist. Otherwise the control has no template of
            // its own.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConversationControls),
                new FrameworkPropertyMetadata(typeof(ConversationControls)));
        }
    }
}
