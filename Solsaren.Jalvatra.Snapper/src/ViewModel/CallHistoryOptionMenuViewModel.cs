using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    ///     The call history options menu view model.
    /// </summary>
    public class CallHistoryOptionMenuViewModel : ObservableRecipient
    {
        /// <summary>
        /// Flag if the menu is currently visible.
        /// </summary>
        private bool _isShowing;
        
        /// <summary>
        /// The placeholder that needs to render the CallHistoryOptionsMenu object.
        /// </summary>
        private object _optionsPlaceholder;
        
        /// <summary>
        /// The call history item view model.
        /// </summary>
        private CallHistoryItemViewModel _hoverItem;

        /// <summary>
        /// Flag if the call history item view model is identical to the selected view model.
        /// </summary>
        private bool _isSelectedAndHoverItemIdentical;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CallHistoryOptionMenuViewModel" /> class.
        /// </summary>
        public CallHistoryOptionMenuViewModel()
        {
            _log.Debug("ctor");
            IsOptionMenuShowing = false;
            
            OpenConversationV8 = new RelayCommand(OpenConversationItemV8);
            CloseConversationV8 = new RelayCommand(CloseConversationItemV8);
            DeleteCall = new RelayCommand(DeleteCallItem);
            DeleteRelatedConversationsV8 = new RelayCommand(DeleteRelatedConversationsItemV8);
            GetCallHistory = new RelayCommand(GetCallHistoryOfContact);
            GetCallHistoryV8 = new RelayCommand(GetCallHistoryOfContactV8);
        }

        /// <summary>
        /// Gets or sets if the call history menu is showing.
        /// </summary>
        public bool IsOptionMenuShowing
        {
            get => _isShowing;
            set
            {
                _isShowing = value;
                OnPropertyChanged(nameof(IsOptionMenuShowing));
            }
        }

        /// <summary>
        /// Gets or sets the Options Placeholder for the options of a certain call history item. The control works because properties are reused.
        /// </summary>
        public object OptionsPlaceHolder
        {
            get => _optionsPlaceholder;
            set
            {
                _optionsPlaceholder = value;
                OnPropertyChanged(nameof(OptionsPlaceHolder));
            }
        }

        /// <summary>
        /// Gets or sets the call history item view model that triggered the menu to open.
        /// </summary>
        public CallHistoryItemViewModel HoverItem
        {
            get => _hoverItem;
            set
            {
                _hoverItem = value;
                OnPropertyChanged(nameof(HoverItem));
            }
        }

        /// <summary>
        /// Gets or sets if the call history item view model and the selected view are identical.
        /// </summary>
        public bool IsSelectedAndHoverItemIdentical
        {
            get => _isSelectedAndHoverItemIdentical;
            set
            {
                _isSelectedAndHoverItemIdentical = value;
                OnPropertyChanged(nameof(IsSelectedAndHoverItemIdentical));
            }
        }

        /// <summary>
        /// Command that to open a call history item conversation for the Snapper.ActionCenter.
        /// </summary>
        public ICommand OpenConversationV8 { get; }
        
        /// <summary>
        /// Command that to close an open phone item conversation for the Snapper.ActionCenter.
        /// </summary>
        public ICommand CloseConversationV8 { get; }

        /// <summary>
        /// Command that deletes the call history using CallHistoryService.
        /// </summary>
        public ICommand DeleteCall { get; }
        
        /// <summary>
        /// Command that deletes the related conversations for the Snapper.ActionCenter.
        /// </summary>
        public ICommand DeleteRelatedConversationsV8 { get; }
        
        /// <summary>
        /// Command that returns call history of a contact.
        /// </summary>
        public ICommand GetCallHistory { get; }
        
        /// <summary>
        /// Command that returns call history of a contact for the Snapper.ActionCenter.
        /// </summary>
        public ICommand GetCallHistoryV8 { get; }

        /// <summary>
        /// Shows the options menu when clicked on the an hover item otherwise closes.
        /// </summary>
        /// <param name="model">The call history item view model that triggered the menu.</param>
        public void ShowOrCloseCallHistoryMenu(CallHistoryItemViewModel model)
        {
            // Each call flips visibility, so a second call for the same item closes the menu;
            // calling it for a different item while the menu is open also closes it.
            IsOptionMenuShowing = !IsOptionMenuShowing;
            // The menu is shared by all items, so the placeholder and hover item are switched to
            // the item that triggered it.
            OptionsPlaceHolder = model.OptionsPlaceholder;
            HoverItem = model;        
        }
        
        public void OpenConversationItemV8()
        {
            IsOptionMenuShowing = false;
            // Each menu action closes the menu and raises PropertyChanged named after the method;
            // listeners use that name to tell which action was chosen for HoverItem.
            OnPropertyChanged(nameof(OpenConversationItemV8));
        }
        
        public void CloseConversationItemV8()
        {
            IsOptionMenuShowing = false;
            OnPropertyChanged(nameof(CloseConversationItemV8));
        }

        /// <summary>
        /// HoverItem is left unchanged so a listener can still read which item the action was for.
        /// </summary>
        public void DeleteCallItem()
        {
            IsOptionMenuShowing = false;
            OnPropertyChanged(nameof(DeleteCallItem));
        }
        
        public void DeleteRelatedConversationsItemV8()
        {
            IsOptionMenuShowing = false;
            OnPropertyChanged(nameof(DeleteRelatedConversationsItemV8));
        }

        public void GetCallHistoryOfContact()
        {
            IsOptionMenuShowing = false;
            OnPropertyChanged(nameof(GetCallHistoryOfContact));
        }
        
        public void GetCallHistoryOfContactV8()
        {
            IsOptionMenuShowing = false;
            OnPropertyChanged(nameof(GetCallHistoryOfContactV8));
        }

        private static readonly Logger _log = new Logger(nameof(CallHistoryOptionMenuViewModel));
    }
}
