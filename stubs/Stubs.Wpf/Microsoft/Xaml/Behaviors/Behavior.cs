// Stand-in for Microsoft.Xaml.Behaviors.Wpf (Microsoft.Xaml.Behaviors.Behavior), which no package source here serves.
// Only what the GUI and WPF helper projects use: attach to an element, OnAttached/OnDetaching, AssociatedObject.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A piece of behaviour attached to one element. It is a Freezable so that, held in
    /// <see cref="Interaction"/>'s collection, it takes the element's DataContext and its own
    /// properties can be bound in XAML.
    /// </summary>
    public abstract class Behavior : Animatable
    {
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;

        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject => _associatedObject;

        internal void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, _associatedObject))
            {
                return;
            }

            if (_associatedObject != null)
            {
                throw new InvalidOperationException("A behavior can be attached to one element only.");
            }

            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(
                    $"{GetType().Name} cannot be attached to a {dependencyObject.GetType().Name}; it needs a {_associatedType.Name}.");
            }

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();

            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();

            WritePreamble();
            _associatedObject = null;
            WritePostscript();
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// A behavior for elements of type <typeparamref name="T"/>.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
