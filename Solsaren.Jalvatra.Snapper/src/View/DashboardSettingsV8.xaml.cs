using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.ViewModel;
namespace Solsaren.Jalvatra.Snapper.View
{
    public partial class DashboardSettingsV8
    {
        #region Properties

        private static readonly Logger _log = new Logger("DashboardSettingsV8", false);
        private List<CheckBox> _dialogueValueCheckbox;
        private DashboardSettingsViewModelV8 _viewModel;
        /// <summary>
        /// The model is taken from DataContext on first access and cached. A later change of
        /// DataContext is not picked up.
        /// </summary>
        protected DashboardSettingsViewModelV8 Model => _viewModel ??= (DashboardSettingsViewModelV8)DataContext;

        #endregion

        #region Constructors

        public DashboardSettingsV8()
        {
            InitializeComponent();
            Unloaded += OnUnloaded;
            
            _dialogueValueCheckbox = new List<CheckBox>();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Remove the event for the check box when they are in use 
        /// </summary>
        /// <param name="sender">DependencyObject</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Handlers are detached and the list is cleared so that reloading the control does not
            // double-subscribe or keep references to the old checkboxes.
            foreach (CheckBox control in _dialogueValueCheckbox)
            {
                control.Click -= this.OnCheckboxClick;
            }

            _dialogueValueCheckbox.Clear();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Execute Command for the Checkbox DialogueValueCheckbox
        /// </summary>
        /// <param name="checkbox">CheckBox that was clicked</param>
        /// <param name="isChecked">Current value of the checkbox</param>
        private void ExcecuteCommand(CheckBox checkbox, bool isChecked)
        {
            try
            {
                // The Tag is bound to the item itself, so each list item must be a DialogueFilter
                // or the cast throws. Any failure here is logged rather than propagated to the UI.
                DialogueFilter currentCheckbox = (DialogueFilter)checkbox.Tag;
                Model.ChangeDialogueCollection(isChecked, currentCheckbox);

                // Toggling "all" pushes the same state to every other checkbox. Setting IsChecked
                // in code does not raise Click, so those boxes do not call the model
                // again.
                if (currentCheckbox == DialogueFilter.All)
                {
                    foreach (CheckBox control in _dialogueValueCheckbox)
                    {
                        if ((DialogueFilter)control.Tag != DialogueFilter.All)
                        {
                            control.IsChecked = isChecked;
                        }
                    }
                }
                else
                {
                    // After an individual change, the "all" box follows whether the stored filter
                    // now contains every dialogue type. It is read back after
                    // ChangeDialogueCollection has updated it.
                    CheckBox allCheckBox = _dialogueValueCheckbox.FirstOrDefault(x => (DialogueFilter)x.Tag == DialogueFilter.All);

                    if (allCheckBox != null)
                    {
                        ObservableCollection<DialogueValue> dialogueFilter = Model.SettingInformation["DialogueFilter"].GetConvertedValue<ObservableCollection<DialogueValue>>();

                        if (CheckDialogueTypesCount(dialogueFilter))
                        {
                            allCheckBox.IsChecked = true;
                        }
                        else
                        {
                            allCheckBox.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("ExcecuteCommand error", ex, nameof(this.ExcecuteCommand));
            }
        }

        /// <summary>
        /// Check if all dialogue types are selected
        /// </summary>
        /// <param name="dialogueFilter">Dialogue item collection</param>
        /// <returns>Return true if all dialogue types are selected</returns>
        private bool CheckDialogueTypesCount(ObservableCollection<DialogueValue> dialogueFilter)
        {
            // This compares only counts. It relies on the stored filter holding each DialogueValue
            // at most once; duplicates could make a partial selection count as complete.
            if (dialogueFilter.Count == System.Enum.GetNames(typeof(DialogueValue)).Length)
            {
                return true;
            }
            
            return false;
        }
        #endregion

        #region CheckBox Event Handlers

        /// <summary>
        /// Event called when the all dialogue checkbox is loaded
        /// </summary>
        /// <param name="sender">DependencyObject</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnCheckBoxLoaded(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = (CheckBox)sender;
            string dialogueType = checkbox.DataContext.ToString();
            var dialogueFilter = Model.SettingInformation["DialogueFilter"].GetConvertedValue<ObservableCollection<DialogueValue>>();
            checkbox.IsChecked = dialogueFilter.Any(x => x.ToString() == dialogueType);
            checkbox.Click += this.OnCheckboxClick;
            _dialogueValueCheckbox.Add(checkbox);

            // Once the last checkbox of the list has loaded, the whole set is checked if the
            // stored filter holds every dialogue type. This also covers the "all" box, which has
            // no stored entry of its own.
            if (_dialogueValueCheckbox.Count == DialogueListView.Items.Count && CheckDialogueTypesCount(dialogueFilter))
            {
                foreach (CheckBox control in _dialogueValueCheckbox)
                {
                    control.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Event that is called after a dialogue checkbox is toggled by mouse or keyboard
        /// </summary>
        /// <param name="sender">DependencyObject</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnCheckboxClick(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = (CheckBox)sender;
            ExcecuteCommand(checkbox, checkbox.IsChecked.GetValueOrDefault());
        }

        #endregion
    }
}
