using System;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;

namespace Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration
{
    /// <summary>
    /// Builds the default configuration: what a first start writes, and what a configuration read
    /// from file gets where it lacks a module or a key.
    /// </summary>
    public static class ConfigurationConstructor
    {
        /// <summary>
        /// The Up of the newest migration step (8.3). The defaults already hold every key the steps
        /// add, so a module of this version is never migrated.
        /// </summary>
        private static readonly Version CurrentVersion = new(8, 3, 0, 0);

        /// <summary>
        /// Modules are added in this order: General, UccModule, ScreenRecording, Prefered. Commit
        /// runs only after all of them are added.
        /// </summary>
        public static Solsaren.Jalvatra.Configuration.Configuration CreateConfig()
        {
            var configuration = new Solsaren.Jalvatra.Configuration.Configuration();
            configuration.AddItem(CreateGeneralModule());
            // UccModule starts with no items.
            configuration.AddItem(Module("UccModule", "The contact centres, one group each"));
            configuration.AddItem(CreateScreenRecordingModule());

            // Reading matches module names only case-insensitively, so any spelling other than
            // Prefered names a different module.
            var prefered = Module("Prefered", "Choices remembered between starts");
            // No contact centre is selected until the first one connects.
            Add(prefered, "SelectedUcc", "The contact centre selected last", null);
            configuration.AddItem(prefered);

            configuration.Commit();
            return configuration;
        }

        private static ConfigModule CreateGeneralModule()
        {
            var general = Module("General", "General settings");

            Add(general, "Language", "Language of the user interface; empty follows Windows", string.Empty);
            // Boolean defaults are written as bool.FalseString or bool.TrueString, and enum
            // defaults as the member name.
            Add(general, "ClientType", "Type of the client the Snapper will interact with", ClientType.Skype4Business.ToString());
            Add(general, "TeamsClientId", "ClientId of Graph API that will be used to authenticatie with Teams", string.Empty);
            Add(general, "TeamsIdentityProperty", "Property that will used in Snapper as identity when using Teams", TeamsIdentityProperty.UserPrincipalName.ToString());
            Add(general, "DisableTeamsAuthenticationCache", "Don't cache Teams authentication when set to TRUE", bool.FalseString);
            Add(general, "FeatureToggleAccessControl", "Use the newest security to connect with the UCC services", bool.FalseString);
            Add(general, "FeatureToggleAccessControlUrl", "Feature Toggle Access Control url", string.Empty);

            Add(general, "SnapperLayout", "Changes layout of Snapper to classic or modern", SnapperLayoutType.Classic.ToString());
            Add(general, "StaysOpen", "Snapper stays open if you click outside the window when set to TRUE", bool.FalseString);
            Add(general, "AlwaysOnTop", "Snapper stays on top of other windows when set to TRUE", bool.FalseString);
            Add(general, "AttachedToClient", "Snapper is attached to the client window when set to TRUE", bool.TrueString);
            Add(general, "AttachedToRightSide", "Snapper is attached to right side of primary screen when set to TRUE", bool.FalseString);
            Add(general, "MenuLayout", "Orientation of the menu", "Vertical");

            Add(general, "EnableAutomaticAnswer", "Auto accept calls when set to TRUE", bool.FalseString);
            Add(general, "EnableAutomaticUccAnswer", "Auto accept only UCC calls", bool.FalseString);
            // Every value is held as a string, so numeric defaults are written as text.
            Add(general, "AutomaticAnswerInterval", "Interval when the call gets auto accept", "0");
            Add(general, "DisableRestoreActiveWindow", "Do not restore previous active window after auto accept call", bool.FalseString);
            Add(general, "SkipConfirmClickToDial", "Dial direct, skip confirm call button when set to TRUE", bool.FalseString);
            Add(general, "DialCountryCode", "Dial with already filled in country code", string.Empty);

            Add(general, "EnablePresenceToBusy", "Set the presence to busy during wrap-up when set to TRUE", bool.FalseString);
            Add(general, "ShowWrapupMenuButton", "Show the button in the menu when set to TRUE", bool.FalseString);
            Add(general, "WrapupIncreaseInterval", "Seconds added to the wrap-up time by one increase", "30");
            Add(general, "EnableRecordingControl", "Start, resume, pause or stop the recording when set to TRUE", bool.FalseString);
            Add(general, "EnableDesktopNotifications", "Show notifications but only available for Windows 10 or higher when set to TRUE", bool.FalseString);

            Add(general, "QuickDropValue", "Seconds within which a dropped call counts as quick drop", "5");
            // The two thresholds default to 20 and 60 seconds.
            Add(general, "SLA1", "First service level threshold in seconds", "20");
            Add(general, "SLA2", "Second service level threshold in seconds", "60");
            Add(general, "SlaFormula", "Formula of the service level; empty uses accepted within SLA1 of all calls", string.Empty);
            Add(general, "StatisticsWaitTime", "Queue time shown in the statistics", WaitTimeOption.Longest.ToString());
            // The values are joined with ';' into one string, in the form "a;b;c".
            Add(general, "DialogueFilter", "Dialogue types shown in the statistics",
                string.Join(";", DialogueValue.Inbound, DialogueValue.Outbound, DialogueValue.Direct));
            Add(general, "EnableAdvancedStatistics", "Enable 'Advanced Statistics' when set to TRUE", bool.FalseString);

            Add(general, "AgentSkillFilter", "Minimum skill score of the agents shown", "0");
            Add(general, "AgentOwnSkillFilter", "Show agent with only the same skill as you", bool.FalseString);
            Add(general, "AgentOrderDirection", "Order of the agent list", "Ascending");
            Add(general, "ShowAgentUccPresence", "Show the UCC presence of agents instead of the client presence when set to TRUE", bool.FalseString);
            Add(general, "ShowAgentLastPresenceChangeTimer", "Show the agent last presence change timer if you are Supervisor", LastPresenceChangeTimerOption.None.ToString());

            return general;
        }

        private static ConfigModule CreateScreenRecordingModule()
        {
            var screenRecording = Module("ScreenRecording", "Screen recording settings");

            Add(screenRecording, "EnableIncomingRecording", "Record incoming calls when set to TRUE", bool.FalseString);
            Add(screenRecording, "EnableOutgoingRecording", "Record outgoing calls when set to TRUE", bool.FalseString);
            Add(screenRecording, "EnablePrefixFilter", "Record only calls to numbers with the prefix when set to TRUE", bool.FalseString);
            Add(screenRecording, "Prefix", "Prefix of the numbers to record", string.Empty);
            Add(screenRecording, "ScreenSelection", "Select the screens that should be recorded", string.Empty);
            Add(screenRecording, "ScreenRecordingLocation", "Where recordings are saved", SaveLocation.Local.ToString());
            Add(screenRecording, "LocalSavePath", "Folder recordings are saved in", string.Empty);
            Add(screenRecording, "SharePointLocation", "Kind of SharePoint recordings are uploaded to", SharePointLocation.Online.ToString());
            Add(screenRecording, "SharePointUrl", "SharePoint site recordings are uploaded to", string.Empty);
            Add(screenRecording, "SharePointUsername", "User name for SharePoint", string.Empty);
            Add(screenRecording, "SharePointPassword", "Encrypted password for SharePoint", string.Empty);
            Add(screenRecording, "EnableCallPropertyService", "Save SharePoint upload URL to UCC database is enabled when set to true", bool.FalseString);

            return screenRecording;
        }

        private static ConfigModule Module(string name, string description)
        {
            // Every module built here carries CurrentVersion, including the empty UccModule and
            // Prefered.
            return new ConfigModule(name, description) { Version = CurrentVersion };
        }

        private static void Add(ConfigModule module, string name, string description, string value)
        {
            // The fourth argument takes the place that Default takes in XmlPersistency, so value
            // becomes the default and Value stays unset; every key is marked mandatory.
            module.AddItem(new ConfigurableValue(name, description, true, value));
        }
    }
}
