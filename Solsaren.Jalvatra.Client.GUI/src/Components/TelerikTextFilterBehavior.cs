/*
 * Connects a TextBox to the first filter of a FilteringViewModel found in its DataContext. Typing
 * sets a Contains filter on the typed text, and emptying the box unsets the filter value. The view
 * model is picked up on attach and again whenever the DataContext changes. The behavior also
 * listens to the filter itself, so when its Value is unset from elsewhere, the box is cleared to
 * match.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Solsaren.Jalvatra.Client.GUI.Components
{
  using Microsoft.Xaml.Behaviors;
  using global::Telerik.Windows.Data;

  public class TelerikTextFilterBehavior : Behavior<FrameworkElement>
  {
    TextBox _textbox;
    FilteringViewModel _viewmodel;

    protected override void OnAttached()
    {
      base.OnAttached();

      // Only a TextBox can be the associated element, since the TextChanged hookup below goes
      // through this cast.
      _textbox = AssociatedObject as TextBox;
      var viewmodel = this.AssociatedObject.DataContext as FilteringViewModel;
      this.SetViewModel(viewmodel);

      _textbox.TextChanged += this.TextboxOnTextChanged;
      AssociatedObject.DataContextChanged += AssociatedObject_DataContextChanged;
    }

    private void TextboxOnTextChanged(object sender, TextChangedEventArgs args)
    {
      if (_viewmodel == null)
      {
        return;
      }

      if (string.IsNullOrEmpty(_textbox.Text))
      {
        _viewmodel.Filter1.Value = OperatorValueFilterDescriptorBase.UnsetValue;
      }
      else
      {
        try
        {
          // The operator is set again before each value in case it was changed since SetViewModel.
          // Any exception from the filter is written to the console, and the text stays as typed.
          _viewmodel.Filter1.Operator = FilterOperator.Contains;
          _viewmodel.Filter1.Value = _textbox.Text;
        }
        catch (Exception e)
        {
          Console.WriteLine(e);
        }
      }
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
    }

    private void AssociatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      var vm = AssociatedObject.DataContext as FilteringViewModel;
      this.SetViewModel(vm);
    }

    private void SetViewModel(FilteringViewModel vm)
    {
      // A null view model, such as a DataContext of another type, leaves the previous view model
      // and its subscription in place.
      if (vm != null)
      {
        if (_viewmodel != null)
          _viewmodel.Filter1.PropertyChanged -= this.ViewmodelOnPropertyChanged;

        _viewmodel = vm;
        _viewmodel.Filter1.PropertyChanged += this.ViewmodelOnPropertyChanged;
        _viewmodel.Filter1.Operator = FilterOperator.Contains;
      }
    }

    private void ViewmodelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName.Equals("Value"))
      {
        // Clearing the box raises TextChanged, which sets Value to UnsetValue again. The length
        // check stops that from clearing a second time.
        if (_viewmodel.Filter1?.Value == OperatorValueFilterDescriptorBase.UnsetValue && _textbox.Text.Length > 0)
        {
          _textbox.Clear();
        }
      }
    }
  }
}
