/*
 * Exposes the dashboard part of the general settings for binding. It shares the wrapped
 * GeneralSettingsViewModel's SettingInformation dictionary and forwards several list properties to
 * it, while raising change notifications on this object. The agent skill score is clamped to 0–100
 * and written to the "AgentSkillFilter" setting only after edits pause for half a second, because
 * every set restarts a DispatcherTimer. Dialogue filter checkboxes edit the collection held by the
 * "DialogueFilter" setting. The last-presence-change timer setting is wired so that a chosen
 * display string maps back to an option index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using log4net;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
	public class DashboardSettingsViewModelV8 : ObservableRecipient
    {
        #region Private consts

        /// <summary>
        /// Keys into SettingInformation. DialogueFilter and AgentSkillFilter are read with the
        /// indexer directly, so those entries must exist; only ShowAgentLastPresenceChangeTimer is
        /// checked with ContainsKey first.
        /// </summary>
        private const string DIALOGUEFILTER = "DialogueFilter";
        private const string SHOWAGENTLASTPRESENCECHANGETIMER = "ShowAgentLastPresenceChangeTimer";
        private const string AGENTSKILLFILTER = "AgentSkillFilter";

        #endregion

        #region Private fields
        /// <summary>
        /// Debounce timer for AgentSkillScore: each set restarts it, and its tick pushes the score
        /// into the setting.
        /// </summary>
        private readonly DispatcherTimer _agentSkillScoreTimer;
        private List<DialogueFilter> _supportedDialogueTypes;
        /// <summary>
        /// Display strings for the timer option; an entry's position is used as the
        /// LastPresenceChangeTimerOption value and back.
        /// </summary>
        private List<string> _allAgentLastPresenceChangeTimerOptions;
        private int _agentSkillScore;
        private static readonly ILog Log = LogManager.GetLogger("DashboardSettingsViewModelV8");
        #endregion

        #region Public Properties

        public ConfigurableGroup Config { get; }
        /// <summary>
        /// This is the wrapped view model's own dictionary, so writes made here are the ones it
        /// sees.
        /// </summary>
        public Dictionary<string, SettingItemViewModel> SettingInformation => ViewModel.SettingInformation;

        public List<DialogueFilter> SupportedDialogueTypes
        {
            get => _supportedDialogueTypes;
            set
            {
                _supportedDialogueTypes = value;
                OnPropertyChanged("SupportedDialogueTypes");
            }
        }

        public List<WaitTimeOption> StatisticsWaitTimeValues
        {
            // Stored on the wrapped view model; the setter raises the notification on this object
            // so bindings here refresh.
            get => ViewModel.StatisticsWaitTimeValues;
            set
            {
                ViewModel.StatisticsWaitTimeValues = value;
                OnPropertyChanged("StatisticsWaitTimeValues");
            }
        }

        public List<AcceptedType> AllAcceptedTypes
        {
            get => ViewModel.AllAcceptedTypes;
            set
            {
                ViewModel.AllAcceptedTypes = value;
                OnPropertyChanged("AllAcceptedTypes");
            }
        }

        public List<MissedType> AllMissedTypes
        {
            get => ViewModel.AllMissedTypes;
            set
            {
                ViewModel.AllMissedTypes = value;
                OnPropertyChanged("AllMissedTypes");
            }
        }

        public int AgentSkillScore
        {
            get => _agentSkillScore;
            set
            {
                _agentSkillScore = value;
                // Clamped before anything else sees it: setting 150 stores 100, and -5 stores 0.
                if (_agentSkillScore < 0)
                {
                    _agentSkillScore = 0;
                }
                else if (_agentSkillScore > 100)
                {
                    _agentSkillScore = 100;
                }

                // Stop then Start restarts the full 0.5 s interval, so a burst of changes, such as
                // a slider drag, writes the setting once, half a second after the last change.
                _agentSkillScoreTimer.Stop();
                _agentSkillScoreTimer.Start();

                // The bound property updates at once, while the underlying setting only follows on
                // the timer tick.
                OnPropertyChanged("AgentSkillScore");
            }
        }

        public List<string> AllAgentLastPresenceChangeTimerOptions
        {
            get => _allAgentLastPresenceChangeTimerOptions;
            set
            {
                _allAgentLastPresenceChangeTimerOptions = value;
                OnPropertyChanged("AllAgentLastPresenceChangeTimerOptions");
            }
        }

        private GeneralSettingsViewModel ViewModel { get; }

        #endregion
        /// <summary>
        /// ViewModel must be assigned first because SettingInformation reads through it, and the
        /// options list must exist before SetupModelDelegates indexes it.
        /// </summary>
        public DashboardSettingsViewModelV8(GeneralSettingsViewModel viewmodel)
        {
            ViewModel = viewmodel;
            _allAgentLastPresenceChangeTimerOptions = GetAgentLastPresenceChangeTimerOptions();
            _supportedDialogueTypes = new List<DialogueFilter>
            {
                DialogueFilter.All,
                DialogueFilter.Direct,
                DialogueFilter.Inbound,
                DialogueFilter.Outbound,
            };
            // A DispatcherTimer raises Tick on the dispatcher of the thread that creates it, so
            // the tick handler runs on that thread.
            _agentSkillScoreTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(0.5)
            };
            _agentSkillScoreTimer.Tick += OnAgentSkillScoreTimerTick;
            SetupModelDelegates();
        }

        #region Public Methods

        public List<string> GetAgentLastPresenceChangeTimerOptions ()
        {
            // The first option is the localized text for the current UI culture, looked up on each
            // call; the other two are fixed format strings.
            string resourceString = Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("Settings_GeneralAgentLastPresenceChangeTimer_Hidden", Thread.CurrentThread.CurrentUICulture);
            return new List<string>
            {
                resourceString,
                "hh:mm",
                "hh:mm:ss",
            };
        }

        #endregion

        #region Internal Methods

        internal void ChangeDialogueCollection(bool isChecked, DialogueFilter dialogueFilterName)
        {
            // The list is the live collection from the setting, so the changes below edit the
            // setting's value in place.
            var checkBoxList = SettingInformation[DIALOGUEFILTER].GetConvertedValue<ObservableCollection<DialogueValue>>();
            // "All" clears the list. Checking it then adds all three types, and unchecking it
            // leaves the list empty.
            if (dialogueFilterName == DialogueFilter.All)
            {
                checkBoxList.Clear();
                if (isChecked)
                {
                    var range = new List<DialogueValue> { DialogueValue.Inbound, DialogueValue.Outbound, DialogueValue.Direct };
                    checkBoxList.AddRange(range);
                }
                return;
            }

            // The filter is mapped to DialogueValue by enum name, so each non-All DialogueFilter
            // member needs a DialogueValue member with the same name, or Parse throws.
            var dialogueType = (DialogueValue)System.Enum.Parse(typeof(DialogueValue), dialogueFilterName.ToString());
            // A duplicate check adds nothing. Only an unchecked box goes to Remove.
            if (isChecked && !checkBoxList.Any(x => x == dialogueType))
            {
                checkBoxList.Add(dialogueType);
            }
            else if (!isChecked)
            { checkBoxList.Remove(dialogueType); }
        }

        #endregion

        #region Private Methods

        private void SetupModelDelegates()
        {
            if (SettingInformation.ContainsKey(SHOWAGENTLASTPRESENCECHANGETIMER))
            {
                var showAgentLastPresenceChangeTimer = SettingInformation[SHOWAGENTLASTPRESENCECHANGETIMER];
                // A chosen display string is turned into its position in the options list, and
                // that position is stored as the enum value.
                showAgentLastPresenceChangeTimer.SetResourceStringValueDelegateV8 = (value) =>
                {
                    var index = _allAgentLastPresenceChangeTimerOptions.IndexOf(value.ToString());
                    showAgentLastPresenceChangeTimer.SetResourceStringV8(value);
                    showAgentLastPresenceChangeTimer.Value = (LastPresenceChangeTimerOption)index;
                };
                // Initial display text is picked by casting the current value to an index, e.g.
                // option 2 shows "hh:mm:ss".
                showAgentLastPresenceChangeTimer.ResourceStringValueV8 = _allAgentLastPresenceChangeTimerOptions[(int)showAgentLastPresenceChangeTimer.Value];
            }
        }

        #endregion

        #region EventHandler

        private void OnAgentSkillScoreTimerTick(object sender, System.EventArgs args)
        {
            // Stopped so each burst of score changes causes one write, not one every half second.
            _agentSkillScoreTimer.Stop();
            SettingInformation[AGENTSKILLFILTER].Value = AgentSkillScore;
        }

        #endregion
    }
}
