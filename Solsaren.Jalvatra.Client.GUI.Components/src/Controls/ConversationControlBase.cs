using System.Windows;
using System.Windows.Controls;
using Solsaren.Jalvatra.Client.Generic;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// A conversation control with a conversation state
    /// </summary>
    public class ConversationControlBase : ContentControl
    {
        /// <summary>
        /// Identifies the state dependency property.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(ConversationState), typeof(ConversationControlBase), new PropertyMetadata(ConversationState.Empty));

        /// <summary>
        /// Identifies the <see cref="AvModalityState"/> property.
        /// </summary>
        public static readonly DependencyProperty AvModalityStateProperty =
            DependencyProperty.Register("AvModalityState", typeof(ModalityState), typeof(ConversationControlBase), new PropertyMetadata(ModalityState.Unassignable));

        /// <summary>
        /// Gets or sets the state of the conversation in this DMW.
        /// </summary>
        public ConversationState State
        {
            // Starts as ConversationState.Empty. Subclasses and styles read it through the
            // dependency property, so any change logic belongs in property metadata, not in this
            // setter.
            get { return (ConversationState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the state of the audio/video modality in this DMW.
        /// </summary>
        public ModalityState AvModalityState
        {
            // Starts as ModalityState.Unassignable until a value is bound or set.
            get { return (ModalityState)GetValue(AvModalityStateProperty); }
            set { SetValue(AvModalityStateProperty, value); }
        }

        /// <summary>
        /// Initializes the <see cref="ConversationControlBase"/> class.
        /// </summary>
        static ConversationControlBase()
        {
            // This keys the default style to this type. Subclasses that override the key again,
            // such as ConversationControls, get their own style instead of this one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConversationControlBase),
                new FrameworkPropertyMetadata(typeof(ConversationControlBase)));
        }
    }
}
