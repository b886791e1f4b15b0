// Stand-in for Microsoft.Xaml.Behaviors.Wpf (EventTrigger, InvokeCommandAction, TriggerCollection and the library's XAML
// namespace), which no package source here serves: an event of an element runs a command, with the event's arguments
// or a parameter. Only what the views use.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// The event triggers of one element; a trigger listens to the element from when it is added until it
    /// is removed.
    /// </summary>
    public sealed class TriggerCollection : FreezableCollection<EventTrigger>
    {
        private readonly DependencyObject _associatedObject;
        private readonly List<EventTrigger> _attached = new();

        internal TriggerCollection(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var trigger in _attached.ToArray())
            {
                if (!Contains(trigger))
                {
                    _attached.Remove(trigger);
                    trigger.Detach();
                }
            }

            foreach (var trigger in this)
            {
                if (trigger != null && !_attached.Contains(trigger))
                {
                    _attached.Add(trigger);
                    trigger.Attach(_associatedObject);
                }
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection(null);
        }
    }

    /// <summary>
    /// Runs its actions each time the element raises the event named <see cref="EventName"/>.
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public class EventTrigger : Animatable
    {
        // Held in a property of the trigger, so the actions take the element's DataContext through it.
        private static readonly DependencyProperty ActionCollectionProperty =
            DependencyProperty.Register("ActionCollection", typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger),
                new FrameworkPropertyMetadata(null));

        private static readonly MethodInfo _onEventMethod =
            typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);

        private object _source;
        private EventInfo _event;
        private Delegate _handler;

        public string EventName { get; set; }

        public FreezableCollection<InvokeCommandAction> Actions
        {
            get
            {
                var actions = (FreezableCollection<InvokeCommandAction>)GetValue(ActionCollectionProperty);
                if (actions == null)
                {
                    actions = new FreezableCollection<InvokeCommandAction>();
                    SetValue(ActionCollectionProperty, actions);
                }

                return actions;
            }
        }

        internal void Attach(DependencyObject source)
        {
            Detach();
            if (source == null || string.IsNullOrEmpty(EventName))
            {
                return;
            }

            _event = source.GetType().GetEvent(EventName)
                ?? throw new ArgumentException($"{source.GetType().Name} has no event {EventName}.");
            // The handler takes (object, EventArgs), which every event handler type of WPF can be bound to.
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, _onEventMethod);
            _event.AddEventHandler(source, _handler);
            _source = source;
        }

        internal void Detach()
        {
            if (_source != null)
            {
                _event.RemoveEventHandler(_source, _handler);
            }

            _source = null;
            _event = null;
            _handler = null;
        }

        private void OnEvent(object sender, EventArgs args)
        {
            foreach (var action in Actions)
            {
                action.Invoke(args);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }

    /// <summary>
    /// Executes <see cref="Command"/> with <see cref="CommandParameter"/>, or with the event's arguments when
    /// <see cref="PassEventArgsToCommand"/> is set, if the command can execute.
    /// </summary>
    public class InvokeCommandAction : Animatable
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public bool PassEventArgsToCommand { get; set; }

        internal void Invoke(EventArgs args)
        {
            var parameter = PassEventArgsToCommand ? args : CommandParameter;
            var command = Command;
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new InvokeCommandAction();
        }
    }
}
