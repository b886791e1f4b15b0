/*
 * Represents one status choice in an agent list, with its brushes, a localized label, a filter
 * over agents and a count of the agents that pass it. The constructor fixes the look and label
 * from a status or a reason-code title. SetFilters or SetAdvFilters then builds the Filter
 * predicate, which Update applies to a collection of AgentViewModel objects to set Count and, on
 * request, broadcast it. A filter must be set before Update runs, because Enumerable.Count throws
 * ArgumentNullException when given a null predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Snapper.Messages;
using Properties = Solsaren.Jalvatra.Snapper.Resources.Properties;
using ClientStatus = Solsaren.Jalvatra.Client.Generic.Status;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    /// Derives from ObservableRecipient so that bound views are told when Count changes; every
    /// other property is fixed at construction.
    /// </summary>
    public class AgentOptionViewModel : ObservableRecipient
    {
        /// <summary>
        /// Backing field for Count, starting at zero until Update first runs.
        /// </summary>
        private int _count = 0;
        /// <summary>
        /// A non-empty reasonCodeTitle takes precedence over status for the color and text; status
        /// is stored in either case and still drives SetFilters.
        /// </summary>
        public AgentOptionViewModel(Status? status, string reasonCodeTitle = "")
        {
            Status = status;

            // For Custom state
            if (!string.IsNullOrEmpty(reasonCodeTitle))
            {
                // The title itself is used as the resource key, so Text is null when no resource
                // has that name; ColorV8 and FullColorV8 are never assigned on this path and stay
                // null.
                var culture = Thread.CurrentThread.CurrentUICulture;
                Color = Colors.Busy;
                Text = Properties.Resources.ResourceManager.GetString(reasonCodeTitle, culture);
                TextV8 = Text;
            }
            else
            {
                // A null status matches no case label and falls to default, which gives the "all
                // agents" option.
                switch (status)
                {
                    case ClientStatus.Available:
                        Color = Colors.Available;
                        ColorV8 = Colors.AvailableV8;
                        FullColorV8 = Colors.AvailableFullColorV8;
                        Text = Properties.Resources.ResourceManager.GetString("Status_Available",
                            Thread.CurrentThread.CurrentUICulture);
                        TextV8 = Text;
                        break;
                    case ClientStatus.Busy:
                        Color = Colors.Busy;
                        ColorV8 = Colors.BusyV8;
                        FullColorV8 = Colors.BusyFullColorV8;
                        Text = Properties.Resources.ResourceManager.GetString("Status_Busy",
                            Thread.CurrentThread.CurrentUICulture);
                        TextV8 = Text;
                        break;
                    case ClientStatus.BeRightBack:
                        Color = Colors.Away;
                        ColorV8 = Colors.AwayV8;
                        FullColorV8 = Colors.AwayFullColorV8;
                        Text = Properties.Resources.ResourceManager.GetString("Status_Away",
                            Thread.CurrentThread.CurrentUICulture);
                        TextV8 = Text;
                        break;
                    case ClientStatus.Offline:
                        Color = Colors.Offline;
                        ColorV8 = Colors.OfflineV8;
                        FullColorV8 = Colors.OfflineFullColorV8;
                        Text = Properties.Resources.ResourceManager.GetString("Status_Offline",
                            Thread.CurrentThread.CurrentUICulture);
                        TextV8 = Text;
                        break;
                    // Covers null and every status without its own case, such as Meet or DND, and
                    // is the only branch where TextV8 comes from a separate resource than Text.
                    default:
                        Color = Colors.Default;
                        ColorV8 = Colors.DefaultV8;
                        FullColorV8 = Colors.DefaultFullColorV8;
                        Text = Properties.Resources.ResourceManager.GetString("Agents_All",
                            Thread.CurrentThread.CurrentUICulture);
                        TextV8 = Properties.Resources.ResourceManager.GetString("Agents_AllV8",
                            Thread.CurrentThread.CurrentUICulture);
                        break;
                }
            }
        }

        public Status? Status { get; }
        public System.Windows.Media.SolidColorBrush Color { get; }
        public System.Windows.Media.SolidColorBrush ColorV8 { get; }
        public System.Windows.Media.SolidColorBrush FullColorV8 { get; }
        public string Text { get; }
        public string TextV8 { get; }
        /// <summary>
        /// Stays null until SetFilters or a recognized SetAdvFilters key assigns it; it takes
        /// object so it can be used as a plain predicate, and each call casts the item to
        /// AgentViewModel.
        /// </summary>
        public Func<object, bool> Filter { get; private set; }
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public int Count
        {
            get => _count;
            set
            {
                _count = value;
                OnPropertyChanged(nameof(Count));
            }
        }

        /// <summary>
        /// Builds Filter from Status, letting one option cover several client statuses: Busy also
        /// takes Meet, BeRightBack also takes DND and OnThePhone, and Offline also takes Inactive.
        /// When ownSkillFilter is true, ownSkills must be non-null, and only its keys are compared,
        /// never its values. Exactly one of each pair of if statements assigns, so Filter is always
        /// replaced.
        /// </summary>
        internal void SetFilters(int agentSkillFilter,
            bool ownSkillFilter = false, Dictionary<string, int> ownSkills = null)
        {
            switch (Status)
            {
                // The status test uses null-conditional access, so a null item or a null
                // ReasonCode gives false, and the && short-circuit stops the later Agent.Skills
                // access from being reached.
                case ClientStatus.Available:
                    // Check if any skill reaches the skill level filter
                    if (!ownSkillFilter)
                        Filter = x => ((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Available &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter);

                    // Check if any of the skills are matching to agent's skill level in Settings
                    if (ownSkillFilter)
                        Filter = x => ((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Available &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s =>
                                          ownSkills.Any(f => f.Key == s.Key));
                    // Example with agentSkillFilter 3, skills {A:2, B:4} and ownSkills {A:5}: B
                    // reaches 3 and A shares a key, so the agent passes; the two checks are
                    // independent, so the skill that reaches the level need not be the shared one.
                    break;
                case ClientStatus.Busy:
                    // Check if any skill reaches the skill level filter
                    if (!ownSkillFilter)
                        Filter = x => (((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Busy ||
                                       ((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Meet) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter);

                    // Check if any of the skills are matching to agent's skill level in Settings
                    if (ownSkillFilter)
                        Filter = x => (((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Busy ||
                                       ((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Meet) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s =>
                                          ownSkills.Any(f => f.Key == s.Key));
                    break;
                case ClientStatus.BeRightBack:
                    // Check if any skill reaches the skill level filter
                    if (!ownSkillFilter)
                        Filter = x => (((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.BeRightBack ||
                                       ((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.DND ||
                                       ((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.OnThePhone) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter);

                    // Check if any of the skills are matching to agent's skill level in Settings
                    if (ownSkillFilter)
                        Filter = x => (((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.BeRightBack ||
                                       ((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.DND ||
                                       ((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.OnThePhone) &&
                                        ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s =>
                                          ownSkills.Any(f => f.Key == s.Key));
                    break;
                case ClientStatus.Offline:
                    // Check if any skill reaches the skill level filter
                    if (!ownSkillFilter)
                        Filter = x => (((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Offline ||
                                       ((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Inactive) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter);

                    // Check if any of the skills are matching to agent's skill level in Settings
                    if (ownSkillFilter)
                        Filter = x => (((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Offline ||
                                       ((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Inactive) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s =>
                                          ownSkills.Any(f => f.Key == s.Key));
                    break;

                // Here no ReasonCode test is made, so agents of any status count, and the item and
                // its Agent are dereferenced directly.
                default:
                    // Check If any skill is matching to agent's skill level in Settings
                    if (!ownSkillFilter)
                    {
                        Filter = x => ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter);
                    }
                    else // Check if any skill is the same as agent's skill and satisfy skill level requirement in Settings
                    {
                        // The skill level check comes first and short-circuits, so ownSkills is
                        // only consulted for agents that already have a skill at or above
                        // agentSkillFilter.
                        Filter = x => ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s =>
                                          ownSkills.Any(f => f.Key == s.Key));
                    }

                    break;
            }
        }

        /// <summary>
        /// Selects a filter by a resource key rather than by Status; matching is on the reason
        /// code's localized Title, which is looked up again each time the predicate runs, so it
        /// follows the UI culture in force when Update is called.
        /// </summary>
        internal void SetAdvFilters(int agentSkillFilter,
            string presenceFilter, bool ownSkillFilter = false, Dictionary<string, int> ownSkills = null)
        {
            switch (presenceFilter)
            {
                // Passes agents whose reason code title equals the localized text stored under the
                // State_InCall key, in addition to the skill checks.
                case "State_InCall":
                    // Check if any skill reaches the skill level filter
                    if (!ownSkillFilter)
                        Filter = x => ((AgentViewModel)x)?.ReasonCode?.Title ==
                                      Resources.Properties.Resources.ResourceManager.GetString("State_InCall",
                                          Thread.CurrentThread.CurrentUICulture) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter);

                    // Check if any of the skills are matching to agent's skill level in Settings
                    if (ownSkillFilter)
                        Filter = x => ((AgentViewModel)x)?.ReasonCode?.Title ==
                                      Resources.Properties.Resources.ResourceManager.GetString("State_InCall",
                                          Thread.CurrentThread.CurrentUICulture) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s => ownSkills.Any(f => f.Key == s.Key));

                    break;

                // Takes Busy or Meet but leaves out any agent whose title is the in-call text, so
                // this option and State_InCall never count the same agent.
                case "Status_Busy":
                    // Check if any skill reaches the skill level filter
                    if (!ownSkillFilter)
                        Filter = x => (((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Busy ||
                                       ((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Meet) &&
                                      ((AgentViewModel)x)?.ReasonCode?.Title !=
                                      Resources.Properties.Resources.ResourceManager.GetString("State_InCall",
                                          Thread.CurrentThread.CurrentUICulture) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter);

                    // Check if any of the skills are matching to agent's skill level in Settings
                    if (ownSkillFilter)
                        Filter = x => (((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Busy ||
                                       ((AgentViewModel)x)?.ReasonCode?.Status == ClientStatus.Meet) &&
                                      ((AgentViewModel)x)?.ReasonCode?.Title !=
                                      Resources.Properties.Resources.ResourceManager.GetString("State_InCall",
                                          Thread.CurrentThread.CurrentUICulture) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s => s.Value >= agentSkillFilter) &&
                                      ((AgentViewModel)x).Agent.Skills.Any(s => ownSkills.Any(f => f.Key == s.Key));

                    break;
                // Any other key leaves Filter as it was, whether that is an earlier predicate or
                // null.
                default:
                    break;
            }
        }

        /// <summary>
        /// Enumerates agentCollection once through Count with the current Filter; the Count setter
        /// raises PropertyChanged before any message is sent.
        /// </summary>
        internal void Update(IEnumerable<AgentViewModel> agentCollection, bool sendCount = false)
        {
            Count = agentCollection.Count(Filter);
            // When asked, broadcasts the new count as text on the default WeakReferenceMessenger,
            // tagged as the AgentStatistics menu option, so recipients registered for
            // UpdateMenuNotificationMessage can show it.
            if (sendCount)
            {
                WeakReferenceMessenger.Default.Send(
                    new UpdateMenuNotificationMessage(OpenMenuOption.AgentStatistics, Count.ToString()));
            }
        }
    }
}
