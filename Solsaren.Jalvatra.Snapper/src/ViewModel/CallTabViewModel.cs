/*
 * Backs one call tab by showing the shared call sessions of a CallStatisticsViewModel through a
 * filtered view sorted by duration, counting the visible calls and turning supervisor commands
 * from the tab into SupervisorService requests. Two user controls are bound to the same instance,
 * so both show the same view, count and commands. Amount is recomputed only in the constructor and
 * in Refresh, so the count stays as it was until Refresh runs. The commands send nothing until
 * SetSupervisorService has supplied a service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Logger = Solsaren.Jalvatra.Generic.Logger;
using Solsaren.Jalvatra.Snapper.Service.SupervisorService;
using Solsaren.Jalvatra.Snapper.Model;
using System.Windows.Input;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class CallTabViewModel : ObservableRecipient
    {
        private static readonly Logger _log = new Logger("CallTabViewModel");

        private readonly Predicate<object> _filter;

        /// <summary>
        /// Null until SetSupervisorService runs; every command action checks it and returns without
        /// sending a request while it is null.
        /// </summary>
        private SupervisorService _supervisorService;
        /// <summary>
        /// Serialises Refresh calls on this instance so that one view refresh and its recount are
        /// not interleaved with another.
        /// </summary>
        private readonly object _refreshLock = new object();

        private int _amount;
        private bool _isTakeVisible;

        public CallTabViewModel(string header, UserControl usercontrol, UserControl usercontrolV8, CallStatisticsViewModel callStatisticsViewModel, Predicate<object> filter)
        {
            _supervisorService = null;
            Header = header;

            // Both controls get this instance as DataContext, so their bindings share Calls,
            // Amount and the commands.
            usercontrol.DataContext = this;
            UserControl = usercontrol;
            
            usercontrolV8.DataContext = this;
            UserControlV8 = usercontrolV8;
            
            _filter = filter;
            // Longest calls come first; the filter decides which sessions of the shared collection
            // this tab shows.
            Calls = new CollectionViewSourceModel(callStatisticsViewModel.CallSessions, new List<SortDescription> { new SortDescription("Duration", ListSortDirection.Descending) }, filter);
            // Counts only items that pass the filter, e.g. 10 sessions of which 3 match gives an
            // Amount of 3.
            Amount = Calls.View.Cast<CallInfoViewModel>().Count();
            IsTakeVisible = false;

            TakeCallCommand = new RelayCommand<CallInfoViewModel>(TakeCallAction);
            ListenCallCommand = new RelayCommand<CallInfoViewModel>(ListenCallAction);
            WhisperCallCommand = new RelayCommand<CallInfoViewModel>(WhisperCallAction);
            SpeakCallCommand = new RelayCommand<CallInfoViewModel>(SpeakCallAction);
            TakeOverCallCommand = new RelayCommand<CallInfoViewModel>(TakeOverCallAction);
        }

        public string Header { get; set; }
        public UserControl UserControl { get; set; }
        public UserControl UserControlV8 { get; set; }
        /// <summary>
        /// Set by SetTabColors; these two properties raise no change notification, so bindings see
        /// only the value present when they read it.
        /// </summary>
        public SolidColorBrush ColorV8 { get; set; }
        public SolidColorBrush FullColorV8 { get; set; }

        public CollectionViewSourceModel Calls { get; }
        

        public int Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                OnPropertyChanged("Amount");
            }
        }

        public bool IsTakeVisible
        {
            get { return _isTakeVisible; }
            set
            {
                _isTakeVisible = value;
                OnPropertyChanged("IsTakeVisible");
            }
        }
        
        public ICommand TakeCallCommand { get; }
        public ICommand ListenCallCommand { get; }
        public ICommand WhisperCallCommand { get; }
        public ICommand SpeakCallCommand { get; }
        public ICommand TakeOverCallCommand { get; }

        /// <summary>
        /// Re-applies the filter and sort, then recounts. Any exception is swallowed, and if the
        /// view refresh throws, Amount keeps its previous value.
        /// </summary>
        public void Refresh()
        {
            try
            {
                lock (_refreshLock)
                {
                    Calls.View.Refresh();
                    Amount = Calls.View.Cast<CallInfoViewModel>().Count();
                }
            }
            catch { }
        }

        public void SetSupervisorService(SupervisorService supervisorService)
        {
            _supervisorService = supervisorService;
        }

        public void SetTabColors(string color, string fullColor)
        {
            // ConvertFromString parses a colour text such as a hex value, and the cast requires
            // the result to be a SolidColorBrush.
            var converter = new BrushConverter();
            ColorV8 = (SolidColorBrush) converter.ConvertFromString(color);
            FullColorV8 = (SolidColorBrush)converter.ConvertFromString(fullColor);
        }

        /// <summary>
        /// async void lets this serve as a RelayCommand action; request failures are logged here
        /// because no caller can observe them. The debug entry is written before the null check, so
        /// ignored clicks are logged too.
        /// </summary>
        private async void TakeCallAction(CallInfoViewModel call)
        {
            try
            {
                _log.Debug("TakeCallAction");
                if (call == null || _supervisorService == null) return;
                await _supervisorService.TakeCall(call.CallId);
            }
            catch (Exception ex)
            {
                _log.Error("TakeCallAction error", ex);
            }
        }

        /// <summary>
        /// Listen, whisper, speak and take-over each send SuperviseCall for the call's id with
        /// their own SupervisorCommandState; only that state differs between these handlers.
        /// </summary>
        private async void ListenCallAction(CallInfoViewModel call)
        {
            try
            {
                _log.Debug("ListenCallAction");
                if (call == null || _supervisorService == null) return;
                await _supervisorService.SuperviseCall(call.CallId, SupervisorCommandState.Listen);
            }
            catch (Exception ex)
            {
                _log.Error("ListenCallAction error", ex);
            }
        }

        private async void WhisperCallAction(CallInfoViewModel call)
        {
            try
            {
                _log.Debug("WhisperCallAction");
                if (call == null || _supervisorService == null) return;
                await _supervisorService.SuperviseCall(call.CallId, SupervisorCommandState.Whisper);
            }
            catch (Exception ex)
            {
                _log.Error("WhisperCallAction error", ex);
            }
        }

        private async void SpeakCallAction(CallInfoViewModel call)
        {
            try
            {
                _log.Debug("SpeakCallAction");
                if (call == null || _supervisorService == null) return;
                await _supervisorService.SuperviseCall(call.CallId, SupervisorCommandState.Speak);
            }
            catch (Exception ex)
            {
                _log.Error("SpeakCallAction error", ex);
            }
        }

        private async void TakeOverCallAction(CallInfoViewModel call)
        {
            try
            {
                _log.Debug("TakeOverCallAction");
                if (call == null || _supervisorService == null) return;
                await _supervisorService.SuperviseCall(call.CallId, SupervisorCommandState.TakeOver);
            }
            catch (Exception ex)
            {
                _log.Error("TakeOverCallAction error", ex);
            }
        }
    }
}
