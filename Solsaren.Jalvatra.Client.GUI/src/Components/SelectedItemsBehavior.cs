/*
 * Keeps a bound collection and a RadComboBox's multi-selection in step in both directions. Setting
 * SelectedItems detaches any previous collection, copies the new collection's items into the
 * combo's selection, and then listens both to the collection's CollectionChanged and to the
 * combo's SelectionChanged. Each handler removes both subscriptions before it copies a change
 * across and restores them afterwards, so the copy it makes is not fed back as a new change to the
 * other side. Items are copied only while the combo has an ItemsSource.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Telerik.Windows.Controls;

namespace Solsaren.Jalvatra.Client.GUI.Components
{
  public class SelectedItemsBehavior : Behavior<RadComboBox>
  {
    /// <summary>
    /// Two-way by default, so a binding on SelectedItems needs no Mode. Only a collection that also
    /// implements IList receives changes from the combo; for any other collection the IList cast
    /// yields null and the copy helpers return at once.
    /// </summary>
    public static readonly DependencyProperty SelectedItemsProperty =
    DependencyProperty.Register(
        "SelectedItems",
        typeof(INotifyCollectionChanged),
        typeof(SelectedItemsBehavior),
        new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnSelectedItemsPropertyChanged)));

    public static readonly DependencyProperty AllSelectedTextProperty =
            DependencyProperty.Register(
                    "AllSelectedText",
                    typeof(string),
                    typeof(SelectedItemsBehavior),
                    new PropertyMetadata(""));

    private RadComboBox ComboBox => this.AssociatedObject;

    /// <summary>
    /// The collection currently subscribed to, kept so its handler can be detached when
    /// SelectedItems changes again. It is null while nothing is attached.
    /// </summary>
    private INotifyCollectionChanged LastCollection;

    public INotifyCollectionChanged SelectedItems
    {
      get => (INotifyCollectionChanged)this.GetValue(SelectedItemsProperty);
      set => this.SetValue(SelectedItemsProperty, value);
    }

    public string AllSelectedText
    {
      get => (string)this.GetValue(AllSelectedTextProperty);
      set => this.SetValue(AllSelectedTextProperty, value);
    }

    private static void OnSelectedItemsPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
    {
      var behavior = (SelectedItemsBehavior)target;

      // The previous list is always detached. When the combo has no ItemsSource, a change away
      // from a list only detaches and attaches nothing.
      if (behavior.LastCollection != null)
      {
        behavior.LastCollection.CollectionChanged -= behavior.ContextSelectedItems_CollectionChanged;
        behavior.UnloadListSubscription();
        behavior.LastCollection = null;

        if (behavior.ComboBox.ItemsSource == null)
        {
          return;
        }
      }

      // A null new value leaves the behavior detached until SelectedItems is set again.
      var collection = args.NewValue as INotifyCollectionChanged;

      if (collection != null)
      {
        behavior.LastCollection = collection;
        // The initial copy runs before SelectionChanged is hooked inside LoadListSubscribtion, so
        // filling the combo's selection does not write the same items back into the collection.
        behavior.LoadListSubscribtion(args.NewValue);
        behavior.LastCollection.CollectionChanged += behavior.ContextSelectedItems_CollectionChanged;
      }
    }

    private void LoadListSubscribtion(object items)
    {
      this.AddItems(this.ComboBox.SelectedItems, items as IList);
      this.ComboBox.SelectionChanged += this.ComboSelectionChanged;
    }

    private void UnloadListSubscription()
    {
      this.ComboBox.SelectionChanged -= this.ComboSelectionChanged;
    }

    /// <summary>
    /// Only Add and Remove are mirrored. Replace, Move and Reset actions pass without touching the
    /// combo's selection.
    /// </summary>
    private void ContextSelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      this.UnsubscribeFromEvents();

      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          this.AddItems(this.ComboBox.SelectedItems, e.NewItems);
          break;
        case NotifyCollectionChangedAction.Remove:
          this.RemoveItems(this.ComboBox.SelectedItems, e.OldItems);
          break;
      }

      this.SubscribeToEvents();
    }

    private void ComboSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.UnsubscribeFromEvents();

      // Adds are applied before removals. If the bound collection is not an IList, the cast yields
      // null and both calls do nothing.
      this.AddItems(this.SelectedItems as IList, e.AddedItems);
      this.RemoveItems(this.SelectedItems as IList, e.RemovedItems);

      this.SubscribeToEvents();
    }

    private void RemoveItems(IList target, IList removed)
    {
      if (removed == null || target == null)
      {
        return;
      }

      // Removal is skipped while the combo has no ItemsSource, matching AddItems.
      if (this.ComboBox.ItemsSource != null)
      {
        foreach (var item in removed)
        {
          target.Remove(item);
        }
      }
    }

    private void AddItems(IList target, IList added)
    {
      if (target == null || added == null)
      {
        return;
      }

      // Nothing is added while the combo has no ItemsSource. No duplicate check is made, so an
      // item already in the target is passed to Add again.
      if (this.ComboBox.ItemsSource != null)
      {
        foreach (var item in added)
        {
          target.Add(item);
        }
      }
    }

    /// <summary>
    /// Pair each call with an earlier UnsubscribeFromEvents. Every += adds another handler
    /// instance, and an unpaired call would run each handler twice per event.
    /// </summary>
    private void SubscribeToEvents()
    {
      this.ComboBox.SelectionChanged += this.ComboSelectionChanged;

      if (this.SelectedItems != null)
      {
        this.SelectedItems.CollectionChanged += this.ContextSelectedItems_CollectionChanged;
      }
    }

    private void UnsubscribeFromEvents()
    {
      this.ComboBox.SelectionChanged -= this.ComboSelectionChanged;

      if (this.SelectedItems != null)
      {
        this.SelectedItems.CollectionChanged -= this.ContextSelectedItems_CollectionChanged;
      }
    }
  }
}
