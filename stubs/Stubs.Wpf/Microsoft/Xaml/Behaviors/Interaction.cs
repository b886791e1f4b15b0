// Stand-in for Microsoft.Xaml.Behaviors.Wpf (Microsoft.Xaml.Behaviors.Interaction, BehaviorCollection), which no package
// source here serves: the attached Interaction.Behaviors collection that XAML uses to attach a behavior to an element.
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
