// Stand-in for Microsoft.Xaml.Behaviors.Wpf (Microsoft.Xaml.Behaviors.Interaction, BehaviorCollection), which no package
// source here serves: the attached Interaction.Behaviors and Interaction.Triggers collections that XAML uses to attach a
// behavior or an event trigger to an element.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Holds the behaviors of an element: <c>&lt;i:Interaction.Behaviors&gt;&lt;local:SomeBehavior /&gt;&lt;/i:Interaction.Behaviors&gt;</c>.
    /// </summary>
    public static class Interaction
    {
        // Registered under another name than "Behaviors", so XAML goes through GetBehaviors and adds to
        // the element's own collection instead of setting a new one.
        private static readonly DependencyProperty BehaviorCollectionProperty =
            DependencyProperty.RegisterAttached("BehaviorCollection", typeof(BehaviorCollection), typeof(Interaction),
                new FrameworkPropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorCollectionProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorCollectionProperty, behaviors);
            }

            return behaviors;
        }

        private static readonly DependencyProperty TriggerCollectionProperty =
            DependencyProperty.RegisterAttached("TriggerCollection", typeof(TriggerCollection), typeof(Interaction),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The event triggers of an element: <c>&lt;i:Interaction.Triggers&gt;&lt;i:EventTrigger …/&gt;&lt;/i:Interaction.Triggers&gt;</c>.
        /// </summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggerCollectionProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggerCollectionProperty, triggers);
            }

            return triggers;
        }
    }

    /// <summary>
    /// The behaviors of one element; a behavior is attached when it is added and detached when it is
    /// removed.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject _associatedObject;
        private readonly List<Behavior> _attached = new();

        internal BehaviorCollection(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset carries no old items, so the attached ones are compared with what is left.
            foreach (var behavior in _attached.ToArray())
            {
                if (!Contains(behavior))
                {
                    _attached.Remove(behavior);
                    behavior.Detach();
                }
            }

            foreach (var behavior in this)
            {
                if (behavior != null && !_attached.Contains(behavior))
                {
                    _attached.Add(behavior);
                    behavior.Attach(_associatedObject);
                }
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection(null);
        }
    }
}
