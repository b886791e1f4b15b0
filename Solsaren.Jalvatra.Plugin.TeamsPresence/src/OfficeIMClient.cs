/*
 * Connects to the Teams client through its Office integration COM object and turns the
 * availability numbers it reports into IMPresence values. ConnectToIMClient calls EnsureOI, which
 * first uses IsRunning and GetRegistryValue to check the registry and find the class GUID, then
 * creates the COM object and probes which integration version answers. Presence is read through
 * _currentContact, either on demand in GetCurrentPresenceStatus or when
 * OnContactInformationChanged is called, and both go through GetPresenceStatus and
 * ConvertToIMPresence. _imPresence holds the latest result; only the change path raises
 * OnPresenceChange, while the on-demand path just returns the value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Uc;
using Microsoft.Win32;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Plugin.TeamsPresence
{
    internal partial class OfficeIMClient
    {        
        /// <summary>
        /// Null means there is no integration object yet; EnsureOI returns at once when it is set,
        /// and clears it again after any failed attempt.
        /// </summary>
        private UCOfficeIntegration _officeIntegration;
        private LyncClient _sourceIMClient;
        private ContactSubscription _subscription;        

        /// <summary>
        /// Must be set before GetPresenceStatus runs, since that method queries it directly.
        /// </summary>
        private Contact _currentContact;        
        /// <summary>
        /// Latest converted presence; it starts offline and is replaced by a new object on each
        /// successful read.
        /// </summary>
        private IMPresence _imPresence;
        private static readonly Logger _log = new Logger(nameof(OfficeIMClient));        
        /// <summary>
        /// Class GUID of the Teams integration, filled by IsRunning from the registry and used by
        /// EnsureOI to create the COM object; empty until then.
        /// </summary>
        private string _imGuid;
        private string _office_integration_version;

        internal delegate void PresenceChangeEventHandler(object sender, PresenceChangeEventArgs args);
        /// <summary>
        /// Raised only from the contact-change path, carrying the newly built IMPresence.
        /// </summary>
        internal event PresenceChangeEventHandler OnPresenceChange;

        internal OfficeIMClient()
        {
            _log.Debug("ctor");

            _officeIntegration = null;
            _imGuid = string.Empty;
            _office_integration_version = "15.0.0.0";
            _imPresence = new IMPresence();
            IMConnectionState = new IMConnectionState();
        }

        internal IMConnectionState IMConnectionState { get; private set; }

        /// <summary>
        /// Does nothing when an integration object already exists. The state becomes Connected only
        /// after EnsureOI and ConnectToIMClientClientInterface both succeed; any exception is
        /// logged and swallowed, leaving the state unchanged.
        /// </summary>
        internal void ConnectToIMClient()
        {
            try
            {
                if (_officeIntegration is null)
                {
                    if (EnsureOI())
                    {
                        ConnectToIMClientClientInterface();
                        IMConnectionState.NewState = ConnectionState.Connected;
                    }
                    return;
                }
            }
            catch (Exception exception)
            {
                _log?.Error("Error while connecting to IMClient", exception, nameof(ConnectToIMClient));
                return;
            }
        }
        
        /// <summary>
        /// Returns true once a usable integration object exists; every false return leaves
        /// _officeIntegration null and logs why.
        /// </summary>
        private bool EnsureOI()
        {
            if (_officeIntegration != null)
            {
                return true;
            }

            try
            {
                if (!IsRunning())
                {
                    return false;
                }

                // IsRunning has just set _imGuid; a malformed GUID string throws here and lands in
                // the catch below.
                var officeIntegrationInstance = Type.GetTypeFromCLSID(new Guid(_imGuid));
                _officeIntegration = (UCOfficeIntegration)Activator.CreateInstance(officeIntegrationInstance);
                var theUnknown = Marshal.GetIUnknownForObject(_officeIntegration);

                // QueryInterface checks that the created object exposes the IUCOfficeIntegration
                // interface; a nonzero HRESULT means it does not.
                var iid_IUCOfficeIntegration = new Guid("{6A222195-F65E-467F-8F77-EB180BD85288}");
                IntPtr ppv;
                var hrQueryInterface = Marshal.QueryInterface(theUnknown, ref iid_IUCOfficeIntegration, out ppv);
                if (hrQueryInterface != 0)
                {
                    _log?.Error($"IM client doesn't support {nameof(IUCOfficeIntegration)}", null, nameof(EnsureOI));
                    _officeIntegration = null;
                    return false;
                }

                // Versions are tried newest first: 15, then 14, then 13, on every attempt.
                // _office_integration_version keeps the one that answered.
                _office_integration_version = "15.0.0.0";
                // A version counts as supported only if GetAuthenticationInfo returns exactly this
                // string.
                if (_officeIntegration.GetAuthenticationInfo(_office_integration_version).Equals("<authenticationinfo>"))
                {                    
                    _log?.Info("IM client office integration succeeded for version 15", null, nameof(EnsureOI));
                    return true;
                }

                _office_integration_version = "14.0.0.0";
                if (_officeIntegration.GetAuthenticationInfo(_office_integration_version).Equals("<authenticationinfo>"))
                {                    
                    _log?.Info("IM client office integration succeeded for version 14", null, nameof(EnsureOI));
                    return true;
                }

                _office_integration_version = "13.0.0.0";
                if (_officeIntegration.GetAuthenticationInfo(_office_integration_version).Equals("<authenticationinfo>"))
                {                    
                    _log?.Info("IM client office integration succeeded for version 13", null, nameof(EnsureOI));
                    return true;
                }
                // When no version matches, the created object is dropped, so the next
                // ConnectToIMClient starts over from the registry lookup.
                _log?.Error("IM client doesn't support office integration version 15, 14 or 13", null, nameof(EnsureOI));
                _officeIntegration = null;
            }
            catch (Exception exception)
            {
                // COM failures are told apart by the error names in the exception message;
                // anything else is logged as is.
                if (exception.Message.Contains("REGDB_E_CLASSNOTREG"))
                {
                    _log?.Error($"Skype for Business is not installed properly. Please consider Office repair or use the Teams Graph API.", null, nameof(EnsureOI));
                }
                else if (exception.Message.Contains("E_NOINTERFACE"))
                {
                    _log?.Error($"Skype for Business is not installed or not in the same bit version as Snapper / Teams presence plugin.", null, nameof(EnsureOI));
                }
                else
                {
                    _log?.Error(exception, nameof(EnsureOI));
                }

                // The reference is cleared, so the next call starts over from the registry lookup.
                _officeIntegration = null;
            }
            return false;
        }

        
        /// <summary>
        /// Reads both availability and activity without raising OnPresenceChange. On any failure
        /// the current _imPresence is set offline in place, so whoever got this instance earlier,
        /// from a prior call or an event, sees it turn offline too; the result is never null.
        /// </summary>
        internal IMPresence GetCurrentPresenceStatus()
        {
            try
            {
                GetPresenceStatus(new[] { ContactInformationType.AvailabilityNumber, ContactInformationType.SelfActivity }, false);
            }
            catch
            {
                _imPresence.SetOfflinePresence();
            }

            return _imPresence;
        }

        /// <summary>
        /// Checks, in order, that Teams is the default IM app, that Teams reports itself running,
        /// and that a GUID for it exists; each failed check logs its reason and returns false.
        /// </summary>
        private bool IsRunning()
        {
            var defaultIMApp = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\IM Providers", "DefaultIMApp", 0);
            if (defaultIMApp == null)
            {
                _log?.Error("No IM client found. Install Skype for Business and Teams clients.", null, nameof(IsRunning));
                return false;
            }
            
            // The comparison is exact and case-sensitive.
            if (defaultIMApp != "Teams")
            {
                _log?.Error("Teams is not the default IM client. Make sure it is installed and the Teams client setting 'Register Teams as the chat app for Office (requires restarting Office applications)' is enabled.", null, nameof(IsRunning));
                return false;
            }

            var upAndRunningDefaultValue = (int)Registry.GetValue(@"HKEY_CURRENT_USER\Software\IM Providers\" + defaultIMApp, "UpAndRunning", 0);
            // Only the value 2 counts as running; anything else fails the check.
            if (upAndRunningDefaultValue != 2)
            {
                _log?.Error("Teams client is not running according the registry. Start Teams client.", null, nameof(IsRunning));
                return false;
            }

            // Teams GUID location for various Teams installations
            List<string> teamsGuidList = new List<string>
            {
                @"SOFTWARE\IM Providers\",
                @"SOFTWARE\Wow6432Node\IM Providers\",
                @"SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\IM Providers\",
                @"SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Wow6432Node\IM Providers\",
            };

            // find the Teams GUID
            foreach (var teamsGuid in teamsGuidList)
            {
                // Locations are tried in list order and the first GUID found wins; it is stored in
                // _imGuid for EnsureOI.
                var registryKeyValue = GetRegistryValue(teamsGuid, defaultIMApp);
                if (registryKeyValue != null)
                {
                    _imGuid = (string)registryKeyValue;
                    return true;
                }
            }

            _log?.Error("Cannot find registry entry for the Teams client instance. Reinstall Teams client.", null, nameof(IsRunning));
            return false;            
        }

        /// <summary>
        /// Opens HKEY_LOCAL_MACHINE in the 64-bit view and reads the GUID value under subKey
        /// followed by the app name, for example SOFTWARE\IM Providers\Teams. Returns null when the
        /// key is missing or any error occurs, which the caller treats as not found.
        /// </summary>
        private object GetRegistryValue(string subKey, string defaultIMApp)
        {
            object result = null;
            try
            {
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                RegistryView.Registry64);

                using (var subkeyTeamsGuid = localKey.OpenSubKey(subKey + defaultIMApp))
                {
                    if (subkeyTeamsGuid != null)
                    {
                        result = subkeyTeamsGuid.GetValue("GUID");
                    }
                }
            }
            catch (Exception exception)
            {
                _log?.Error($"Error getting value for subkey {subKey} for IMApp {defaultIMApp}", exception, nameof(GetRegistryValue));
            }            

            return result;
        }

        /// <summary>
        /// Passes only the changed information types to GetPresenceStatus, which raises
        /// OnPresenceChange; errors are rethrown as a plain Exception carrying only the message.
        /// </summary>
        private void OnContactInformationChanged(
           Contact eventSource,
           ContactInformationChangedEventData eventData)
        {
            try
            {
                GetPresenceStatus(eventData.ChangedContactInformation);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Get all presence information which registered by client
        /// 
        /// Note that ContactInformationType.Availability is expected to get from C++, otherwise, we can just read the number.
        /// because .net framework will translate 150 to 3500 which breaks the Presence type convert from our ConvertToIMPresence flow.
        /// </summary>
        private void GetPresenceStatus(ContactInformationType[] contactInformationType, bool raisePresenceChange = true)
        {
            // These defaults stay when a type was not requested; availability 0 converts to the
            // offline presence.
            bool isAvailabilityNumbertype = false;
            bool isSelfActivitytype = false;
            int availability = 0;
            string activityToken = string.Empty;

            try
            {
                for (var i = 0; i < contactInformationType.Length; i++)
                {
                    if (contactInformationType[i] == ContactInformationType.AvailabilityNumber)
                    {
                        isAvailabilityNumbertype = true;
                        break;
                    }
                }

                for (var i = 0; i < contactInformationType.Length; i++)
                {
                    if (contactInformationType[i] == ContactInformationType.SelfActivity)
                    {
                        isSelfActivitytype = true;
                        break;
                    }
                }
                // Only the requested types are fetched, so the dictionary is read just for the
                // ones flagged above.
                ContactInformationDictionary responseContactInformation = _currentContact.BatchGetContactInformation(contactInformationType);

                if (isAvailabilityNumbertype)
                {
                    availability = (int)responseContactInformation[ContactInformationType.AvailabilityNumber];
                }

                if (isSelfActivitytype)
                {
                    activityToken = (string)responseContactInformation[ContactInformationType.SelfActivity];
                }

                // A fresh object replaces _imPresence before the event is raised, so handlers
                // receive the new value.
                _imPresence = ConvertToIMPresence(availability);
                _imPresence.ActivityToken = activityToken;

                if (raisePresenceChange)
                {
                    RaisePresenceChangeEvent();
                }
            }
            catch (Exception exception)
            {
                // Any failure, including a null _currentContact, runs CleanUp before the exception
                // goes to the caller with only its message.
                CleanUp();
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Maps raw availability numbers to presence bands: 3500 gives Available with code 3500,
        /// 15500 gives Away with 15500, 6500 gives Busy with 6500, and 9500 gives DoNotDisturb with
        /// 9500. A value in no band, such as 0 or 18000, keeps the offline defaults from the
        /// IMPresence constructor, code 18000.
        /// </summary>
        private IMPresence ConvertToIMPresence(int availability)
        {
            IMPresence imPresence = new IMPresence();

            if (availability > 0 && availability <= 5999)
            {
                imPresence.Presence = Presence.Available;
                imPresence.Code = 3500;
            }
            else if (availability > 12000 && availability <= 17999)
            {
                imPresence.Presence = Presence.Away;
                imPresence.Code = 15500;
            }
            else if (availability > 6000 && availability <= 8999)
            {
                imPresence.Presence = Presence.Busy;
                imPresence.Code = 6500;
            }
            else if (availability > 9000 && availability <= 11999)
            {
                imPresence.Presence = Presence.DoNotDisturb;
                imPresence.Code = 9500;
            }

            return imPresence;
        }

        private void RaisePresenceChangeEvent()
        {
            // With no subscribers nothing is raised.
            OnPresenceChange?.Invoke(this, new PresenceChangeEventArgs(_imPresence));
        }
    }

    /// <summary>
    /// The event arguments which will be triggered when presence changes
    /// </summary>
    internal class PresenceChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Wraps the presence instance as is, without copying it.
        /// </summary>
        internal PresenceChangeEventArgs(IMPresence imPresence)
        {
            IMPresence = imPresence;
        }

        internal IMPresence IMPresence { get; private set; }
    }
}
