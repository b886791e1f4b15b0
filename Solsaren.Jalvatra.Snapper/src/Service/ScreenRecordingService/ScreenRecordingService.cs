using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.GUI.WPF.Helpers;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Stubs.ScreenCapture;

namespace Solsaren.Jalvatra.Snapper.Service.ScreenRecordingService;

/// <summary>
///     Records the screens during the calls of the selected contact centre, as the ScreenRecording
///     settings ask: incoming and/or outgoing calls, only numbers with the prefix when the filter is
///     on, the screens chosen. A recording runs from the moment the call connects until it ends, and
///     is then moved into LocalSavePath or uploaded to the SharePoint library of its contact centre;
///     with EnableCallPropertyService the upload's URL is saved with the call at the contact centre.
/// </summary>
public class ScreenRecordingService
{
    private const string _ENABLE_INCOMING_RECORDING = "EnableIncomingRecording";
    private const string _ENABLE_OUTGOING_RECORDING = "EnableOutgoingRecording";
    private const string _ENABLE_PREFIX_FILTER = "EnablePrefixFilter";
    private const string _PREFIX = "Prefix";
    private const string _SCREEN_SELECTION = "ScreenSelection";
    private const string _SCREEN_RECORDING_LOCATION = "ScreenRecordingLocation";
    private const string _LOCAL_SAVE_PATH = "LocalSavePath";
    private const string _ENABLE_CALL_PROPERTY_SERVICE = "EnableCallPropertyService";
    private const string _UCC_NAME = "Name";
    private const string _CALL_PROPERTY_SERVICE = "CallPropertyService";
    private const string _FILE_EXTENSION = ".mp4";

    private static readonly Logger _log = new(nameof(ScreenRecordingService));

    private readonly IConfigurationService _configurationService;
    private readonly SharePointConnector _sharePointConnector;
    /// <summary>
    ///     The recordings running, by call id.
    /// </summary>
    private readonly Dictionary<string, Recording> _recordings;
    /// <summary>
    ///     The recordings whose upload failed, by file, until the connector's retry uploads them.
    /// </summary>
    private readonly ConcurrentDictionary<string, Recording> _failedUploads;
    /// <summary>
    ///     The connector uploads one file at a time.
    /// </summary>
    private readonly SemaphoreSlim _upload;
    private IUccManager _uccManager;
    private string _accessToken;

    public ScreenRecordingService()
    {
        _log.Debug("ctor");

        _configurationService = Ioc.Default.GetRequiredService<IConfigurationService>();
        _sharePointConnector = new SharePointConnector();
        _recordings = new Dictionary<string, Recording>(StringComparer.OrdinalIgnoreCase);
        _failedUploads = new ConcurrentDictionary<string, Recording>(StringComparer.OrdinalIgnoreCase);
        _sharePointConnector.RetryUploaded += OnRetryUploaded;
        _upload = new SemaphoreSlim(1, 1);

        var conversationService = Ioc.Default.GetRequiredService<ConversationService>();
        conversationService.RegisterOnModalityConnected(OnModalityConnected);
        conversationService.RegisterOnModalityDisconnected(OnModalityDisconnected);

        // The security service sends the access token each time it signs in or renews it.
        WeakReferenceMessenger.Default.Register<SecurityMessage>(this, OnSecurityMessage);
    }

    /// <summary>
    ///     Whether a call is being recorded, and how the upload of the last recording goes.
    /// </summary>
    public SharePointFileUploadInfo SharePointFileUploadInfo => _sharePointConnector.SharePointFileUploadInfo;

    /// <summary>
    ///     Calls are recorded for the selected contact centre only; none while none is selected. A
    ///     recording that runs goes on until its call ends.
    /// </summary>
    public void ConfigureUcc(IUccManager uccManager)
    {
        _log.Debug($"{nameof(ConfigureUcc)} {uccManager?.Name}");
        _uccManager = uccManager;
    }

    private void OnSecurityMessage(object recipient, SecurityMessage message)
    {
        _accessToken = message.AccessToken;
    }

    private void OnModalityConnected(ConversationSession session)
    {
        var data = session.ConversationSessionData;
        var uccManager = _uccManager;
        if (uccManager == null
            || string.IsNullOrEmpty(data.UccName)
            || !data.UccName.Equals(uccManager.Name, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var module = _configurationService.ScreenRecordingModule;
        var incoming = data.ConversationDirection == ConversationDirection.Inbound;
        if (!module.GetBool(incoming ? _ENABLE_INCOMING_RECORDING : _ENABLE_OUTGOING_RECORDING))
        {
            return;
        }

        if (module.GetBool(_ENABLE_PREFIX_FILTER))
        {
            var number = Number(uccManager, data.ConversationId);
            var prefix = module.Value(_PREFIX)?.Value ?? string.Empty;
            if (!number.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                _log.Info($"{nameof(OnModalityConnected)} {data.ConversationId} '{number}' is outside the prefix '{prefix}'");
                return;
            }
        }

        try
        {
            StartRecording(data.ConversationId, data.UccName, module);
        }
        catch (Exception ex)
        {
            _log.Error($"{nameof(StartRecording)} {data.ConversationId}", ex);
        }
    }

    private void OnModalityDisconnected(ConversationSession session)
    {
        var conversationId = session.ConversationSessionData.ConversationId;
        Recording recording;
        lock (_recordings)
        {
            if (!_recordings.Remove(conversationId, out recording))
            {
                return;
            }
        }

        try
        {
            var length = recording.Recorder.Stop();
            _log.Info($"{nameof(OnModalityDisconnected)} {conversationId} recorded {length}");
        }
        catch (Exception ex)
        {
            _log.Error($"{nameof(OnModalityDisconnected)} {conversationId}", ex);
        }
        finally
        {
            lock (_recordings)
            {
                SharePointFileUploadInfo.IsRecording = _recordings.Count > 0;
            }
        }

        _ = SaveAsync(recording);
    }

    /// <summary>
    ///     A call taken back from hold connects again and goes on in the recording it has.
    /// </summary>
    private void StartRecording(string conversationId, string uccName, ConfigModule module)
    {
        System.Enum.TryParse(module.Value(_SCREEN_RECORDING_LOCATION)?.Value, true, out SaveLocation location);
        if (location == SaveLocation.Local && string.IsNullOrEmpty(module.Value(_LOCAL_SAVE_PATH)?.Value))
        {
            _log.Warn($"{nameof(StartRecording)} {conversationId} not recorded: no {_LOCAL_SAVE_PATH}");
            return;
        }

        lock (_recordings)
        {
            if (_recordings.ContainsKey(conversationId))
            {
                return;
            }

            // Recorded into the temp folder; only a finished recording is saved.
            var fileName = FileName($"{uccName}_{DateTime.Now:yyyyMMdd_HHmmss}_{conversationId}{_FILE_EXTENSION}");
            var folder = Path.Combine(Path.GetTempPath(), "Snapper", "ScreenRecordings");
            Directory.CreateDirectory(folder);

            var recorder = new ScreenRecorder(Screens(module));
            recorder.Start(Path.Combine(folder, fileName));
            _recordings[conversationId] = new Recording(recorder, conversationId, uccName, Path.Combine(folder, fileName), fileName, location);
            SharePointFileUploadInfo.IsRecording = true;

            _log.Info($"{nameof(StartRecording)} {conversationId} into {fileName}");
        }
    }

    private async Task SaveAsync(Recording recording)
    {
        try
        {
            if (recording.Location == SaveLocation.SharePoint)
            {
                await UploadAsync(recording);
                return;
            }

            var folder = _configurationService.ScreenRecordingModule.Value(_LOCAL_SAVE_PATH).Value;
            Directory.CreateDirectory(folder);
            File.Move(recording.FilePath, Path.Combine(folder, recording.FileName), true);

            _log.Info($"{nameof(SaveAsync)} {recording.FileName} saved in {folder}");
        }
        catch (Exception ex)
        {
            _log.Error($"{nameof(SaveAsync)} {recording.FileName}", ex);
        }
    }

    /// <summary>
    ///     Uploads into the library named after the contact centre. A failed upload keeps the file,
    ///     which the connector's retry notice uploads again.
    /// </summary>
    private async Task UploadAsync(Recording recording)
    {
        string uploadUrl;
        await _upload.WaitAsync();
        try
        {
            uploadUrl = await _sharePointConnector.UploadFile(recording.FilePath, recording.UccName, recording.FileName);
        }
        finally
        {
            _upload.Release();
        }

        if (string.IsNullOrEmpty(uploadUrl))
        {
            _failedUploads[recording.FilePath] = recording;
            return;
        }

        await FinishUploadAsync(recording, uploadUrl);
    }

    /// <summary>
    ///     The connector's retry uploaded a recording whose first upload failed: it is finished as after a first
    ///     upload.
    /// </summary>
    private async void OnRetryUploaded(string filePath, string uploadUrl)
    {
        if (!_failedUploads.TryRemove(filePath, out var recording))
        {
            return;
        }

        try
        {
            await FinishUploadAsync(recording, uploadUrl);
        }
        catch (Exception ex)
        {
            _log.Error($"{nameof(OnRetryUploaded)} {recording.FileName}", ex);
        }
    }

    /// <summary>
    ///     The uploaded recording leaves this machine; with EnableCallPropertyService its URL is saved with the call.
    /// </summary>
    private async Task FinishUploadAsync(Recording recording, string uploadUrl)
    {
        File.Delete(recording.FilePath);

        if (_configurationService.ScreenRecordingModule.GetBool(_ENABLE_CALL_PROPERTY_SERVICE))
        {
            await SaveUploadUrlAsync(recording, uploadUrl);
        }
    }

    /// <summary>
    ///     Posts the URL as the call's property to the call-property service of the contact centre's
    ///     settings.
    /// </summary>
    private async Task SaveUploadUrlAsync(Recording recording, string uploadUrl)
    {
        var callPropertyServiceUrl = Groups(_configurationService.UccConfigModule)
            .FirstOrDefault(g => string.Equals(g.Value(_UCC_NAME)?.Value, recording.UccName, StringComparison.OrdinalIgnoreCase))
            ?.Value(_CALL_PROPERTY_SERVICE)?.Value;
        if (string.IsNullOrEmpty(callPropertyServiceUrl))
        {
            _log.Warn($"{nameof(SaveUploadUrlAsync)} {recording.UccName} has no {_CALL_PROPERTY_SERVICE}");
            return;
        }

        var binding = new BasicHttpBinding(callPropertyServiceUrl.StartsWith("https:", StringComparison.OrdinalIgnoreCase)
            ? BasicHttpSecurityMode.Transport
            : BasicHttpSecurityMode.None);
        var callPropertyServiceManager = new CallPropertyServiceManager(binding, new EndpointAddress(callPropertyServiceUrl));

        using var response = await callPropertyServiceManager.CreateAndAddCallPropertyServiceChannelV2Async(recording.UccName,
            recording.ConversationId, callPropertyServiceUrl, uploadUrl, _accessToken);
        if (!response.IsSuccessStatusCode)
        {
            _log.Warn($"{nameof(SaveUploadUrlAsync)} {recording.ConversationId} answered {(int)response.StatusCode}");
            return;
        }

        _log.Info($"{nameof(SaveUploadUrlAsync)} {recording.ConversationId} {uploadUrl}");
    }

    /// <summary>
    ///     The number the contact centre has for the caller or the one called, e.g. "+31201234567";
    ///     empty for a call it does not know or an address that is no number.
    /// </summary>
    private static string Number(IUccManager uccManager, string conversationId)
    {
        var customer = uccManager.SessionManager?.Sessions
            .FirstOrDefault(s => string.Equals(s.CallId, conversationId, StringComparison.OrdinalIgnoreCase))
            ?.CustomerSipAddress;

        return string.IsNullOrEmpty(customer) ? string.Empty : new SipUri(ContactHelper.ParseSipAddress(customer)).PhoneUri;
    }

    /// <summary>
    ///     The chosen screens by device name; the settings name the primary screen by its label.
    /// </summary>
    private static IEnumerable<string> Screens(ConfigModule module)
    {
        var primaryMonitor = Resources.Properties.Resources.ResourceManager.GetString("ScreenRecorder_PrimaryMonitor", Thread.CurrentThread.CurrentUICulture);

        return (module.Value(_SCREEN_SELECTION)?.Value ?? string.Empty)
            .Split(';', StringSplitOptions.RemoveEmptyEntries)
            .Select(s => s.Equals(primaryMonitor, StringComparison.OrdinalIgnoreCase) ? ScreenRecorder.PrimaryScreen : s)
            .ToList();
    }

    private static IEnumerable<ConfigurableGroup> Groups(ConfigurableGroup group)
    {
        return group.ConfigurableItems.OfType<ConfigurableGroup>().SelectMany(g => new[] { g }.Concat(Groups(g)));
    }

    private static string FileName(string name)
    {
        return string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
    }

    private sealed record Recording(ScreenRecorder Recorder, string ConversationId, string UccName, string FilePath, string FileName, SaveLocation Location);
}
