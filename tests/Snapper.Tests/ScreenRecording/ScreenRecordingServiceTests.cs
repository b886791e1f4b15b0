/*
 * Tests that drive ScreenRecordingService through a freshly opened AgentWorkplace, each one
 * setting the screen-recording module's values and committing them before StartRecordingService
 * builds the service. Calls are then played out between the contact centre and the agent's client.
 * Outcomes are checked through SharePointFileUploadInfo, the files in the local save path or
 * SharePoint library folder, and the one request a local HTTP listener receives. Sign-in and retry
 * reach the service through the static WeakReferenceMessenger.Default. So DisposeAsync unregisters
 * each test's service and closes its SharePoint site, keeping them from reaching later tests in
 * the collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Snapper.Tests.Services;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Service.ScreenRecordingService;
using Stubs.SharePoint;
using Xunit;
using ProgramStrings = Solsaren.Jalvatra.Snapper.Resources.Properties.Resources;

namespace Snapper.Tests.ScreenRecording
{
    /// <summary>
    /// The screen recording of the selected contact centre's calls as the Locator configures it,
    /// over calls the contact centre offers or intercepts and the agent's client connects; the
    /// screens are those of the settings, recorded by the screen-capture stand-in.
    /// </summary>
    [Collection(CallsCollection.Name)]
    public class ScreenRecordingServiceTests : IAsyncLifetime
    {
        /// <summary>
        /// A phone-form SIP address whose number starts with +31, so it also passes the prefix
        /// filter used further down.
        /// </summary>
        private const string Customer = "sip:+31201234567@contoso.com;user=phone";
        /// <summary>
        /// Bounds every wait on the call-property listener and on EventuallyAsync, so a missing
        /// request fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan _timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The account the SharePoint site is opened with; UseSharePoint always opens the site with
        /// Password but signs the service in with the password it is given.
        /// </summary>
        private const string UserName = "recorder@contoso.test";
        private const string Password = "Rec0rd!ngs";

        private AgentWorkplace _workplace;
        /// <summary>
        /// Null unless UseSharePoint ran; DisposeAsync closes the site only then.
        /// </summary>
        private string _siteUrl;
        private string _localSavePath;
        /// <summary>
        /// Null until StartRecordingService, so DisposeAsync checks it before unregistering.
        /// </summary>
        private ScreenRecordingService _recording;

        public async Task InitializeAsync()
        {
            _workplace = await AgentWorkplace.OpenAsync();
            // The folder may not exist until a recording is saved, so the tests check
            // Directory.Exists and count its absence as no file.
            _localSavePath = _workplace.Folder.File("recordings");

            var module = _workplace.Configuration.ScreenRecordingModule;
            module.Value("EnableIncomingRecording").Value = bool.TrueString;
            module.Value("ScreenRecordingLocation").Value = "Local";
            module.Value("LocalSavePath").Value = _localSavePath;
            // The primary-monitor entry is the program's own resource string; the first test
            // expects the recording to list \\.\DISPLAY1 for it, followed by the second display.
            module.Value("ScreenSelection").Value = ProgramStrings.ScreenRecorder_PrimaryMonitor + @";\\.\DISPLAY2";
            // Values take effect only once committed, which is why tests change and commit
            // settings before starting the service.
            module.Commit();
        }

        public Task DisposeAsync()
        {
            if (_recording != null)
            {
                // Without this, the service would stay registered on the shared messenger and
                // could answer the sign-in or retry messages sent by later tests.
                WeakReferenceMessenger.Default.UnregisterAll(_recording);
            }

            if (_siteUrl != null)
            {
                SharePointSites.Close(_siteUrl);
            }

            // Disposed last, after the service and site that depend on it are released.
            _workplace.Dispose();
            return Task.CompletedTask;
        }

        [Fact]
        public async Task An_incoming_call_is_recorded_from_connect_to_disconnect_into_the_local_folder()
        {
            StartRecordingService();
            var (session, call) = await _workplace.CustomerCallsAsync(Customer);
            // An offered but unanswered call does not start recording.
            Assert.False(_recording.SharePointFileUploadInfo.IsRecording);

            var connected = Stopwatch.StartNew();
            await call.Voice.AcceptAsync();
            // Both sides connect: the client accepts the voice modality and the contact centre
            // accepts its session.
            _workplace.Centre.Accept(session.CallId);
            Assert.True(_recording.SharePointFileUploadInfo.IsRecording);
            await Task.Delay(600);
            // Nothing is written while the call is still on; the file appears only after the call
            // ends.
            Assert.False(Directory.Exists(_localSavePath) && Directory.EnumerateFiles(_localSavePath).Any());

            // The contact centre hangs up before the client ends the call, and the stopwatch stops
            // after both.
            _workplace.Centre.HangUp(session.CallId);
            call.End();
            connected.Stop();

            Assert.False(_recording.SharePointFileUploadInfo.IsRecording);
            var file = Assert.Single(Directory.GetFiles(_localSavePath));
            Assert.Contains(session.CallId, Path.GetFileName(file));
            // The recorder's text holds the screens and a "length: N ms" line; with a 600 ms wait
            // and a stopwatch of 640 ms, N must fall in 580..660.
            var recorded = File.ReadAllText(file);
            Assert.Contains(@"screens: \\.\DISPLAY1;\\.\DISPLAY2", recorded);
            // The length the recorder wrote, within its clock's grain.
            Assert.InRange(RecordedMilliseconds(recorded), 600 - 20, connected.ElapsedMilliseconds + 20);
        }

        [Fact]
        public async Task On_SharePoint_the_recording_is_uploaded_and_its_url_posted_as_the_calls_property()
        {
            using var callPropertyService = new CallPropertyListener();
            // The correct password, so the upload is accepted.
            var (siteUrl, siteFolder) = UseSharePoint(Password, callPropertyService);
            StartRecordingService();
            // The security service's sign-in.
            WeakReferenceMessenger.Default.Send(new SecurityMessage("token-1", true));

            var (session, call) = await _workplace.CustomerCallsAsync(Customer);
            var connected = Stopwatch.StartNew();
            await call.Voice.AcceptAsync();
            await Task.Delay(300);
            call.End();
            connected.Stop();

            // The listener takes a single request; waiting for it also waits until the upload is
            // finished.
            var request = await callPropertyService.Request.WaitAsync(_timeout);
            // Uploads land in a library folder named after the contact centre.
            var library = Path.Combine(siteFolder, AgentWorkplace.UccName);
            var uploaded = Assert.Single(Directory.GetFiles(library));
            Assert.Contains(session.CallId, Path.GetFileName(uploaded));
            Assert.InRange(RecordedMilliseconds(File.ReadAllText(uploaded)), 300 - 20, connected.ElapsedMilliseconds + 20);
            // The path is built under the folder of the configured .svc address, with the contact
            // centre's name and the call id.
            Assert.Equal($"/CallPropertyService/api/v2/ucc/{AgentWorkplace.UccName}/session/{session.CallId}/callproperty", request.Path);
            Assert.Equal("Bearer token-1", request.Authorization);
            // The posted value is the uploaded file's URL: site URL, then library, then file name.
            Assert.Equal($$"""[{"Name":"ScreenRecordingSaved","Value":"{{siteUrl}}/{{AgentWorkplace.UccName}}/{{Path.GetFileName(uploaded)}}"}]""", request.Body);
            Assert.False(_recording.SharePointFileUploadInfo.IsUploading);
        }

        [Fact]
        public async Task After_a_refused_upload_a_retry_that_succeeds_posts_the_url_and_deletes_the_recording()
        {
            using var callPropertyService = new CallPropertyListener();
            // A wrong password makes the site refuse the sign-in, so the upload fails and the
            // recording stays on disk.
            var (siteUrl, _) = UseSharePoint("wrong", callPropertyService);
            StartRecordingService();

            var (_, call) = await _workplace.CustomerCallsAsync(Customer);
            await call.Voice.AcceptAsync();
            call.End();
            Assert.True(await AgentWorkplace.EventuallyAsync(() => _recording.SharePointFileUploadInfo.ConnectionFailed, _timeout));
            // Where the refused recording was kept, checked below for deletion.
            var recording = _recording.SharePointFileUploadInfo.FilePath;
            Assert.True(File.Exists(recording));

            // The password mended, the notice's retry button.
            var module = _workplace.Configuration.ScreenRecordingModule;
            module.Value("SharePointPassword").Value = Encryption.Encrypt(Password);
            module.Commit();
            // The notification feedback whose source name is ConfirmRetrySharePointConnection is
            // what starts the retry.
            WeakReferenceMessenger.Default.Send(new HeaderNotificationFeedbackMessage(new NotificationSource("ConfirmRetrySharePointConnection", string.Empty)));

            var request = await callPropertyService.Request.WaitAsync(_timeout);
            Assert.Equal($$"""[{"Name":"ScreenRecordingSaved","Value":"{{siteUrl}}/{{AgentWorkplace.UccName}}/{{_recording.SharePointFileUploadInfo.FileName}}"}]""", request.Body);
            // Once the retry is uploaded and its URL posted, the local copy is removed.
            Assert.False(File.Exists(recording));
        }

        [Theory]
        [InlineData("tel:+31201234567", true)]
        [InlineData("sip:+32201234567@contoso.com;user=phone", false)]
        [InlineData("sip:customer@contoso.com", false)]
        public async Task With_the_prefix_filter_only_numbers_with_the_prefix_are_recorded(string customer, bool recorded)
        {
            var module = _workplace.Configuration.ScreenRecordingModule;
            module.Value("EnablePrefixFilter").Value = bool.TrueString;
            // Only numbers beginning with +31 are recorded: the tel URI passes, while the +32
            // number and the SIP name without a number do not.
            module.Value("Prefix").Value = "+31";
            module.Commit();
            StartRecordingService();

            var (_, call) = await _workplace.CustomerCallsAsync(customer);
            await call.Voice.AcceptAsync();
            Assert.Equal(recorded, _recording.SharePointFileUploadInfo.IsRecording);
            call.End();

            // The count of files in the save path, or zero when it was never created, matches
            // whether the call was recorded.
            Assert.Equal(recorded ? 1 : 0, Directory.Exists(_localSavePath) ? Directory.GetFiles(_localSavePath).Length : 0);
        }

        /// <summary>
        /// The agent dials out through the contact centre, which intercepts the call; the client
        /// connects it.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task An_outgoing_call_is_recorded_only_with_outgoing_recording_on(bool outgoing)
        {
            var module = _workplace.Configuration.ScreenRecordingModule;
            module.Value("EnableOutgoingRecording").Value = outgoing.ToString();
            module.Commit();
            StartRecordingService();

            // The contact centre intercepts the dialled call and opens exactly one session for it.
            await _workplace.UccManager.DciManager.DialAsync(_workplace.AgentSipUri, "tel:+31201234567");
            var callId = Assert.Single(_workplace.Centre.Sessions).CallId;
            // The cast gives access to AssignCallIdentifier and ChangeState, so the test can tie
            // the client's conversation to the centre's session.
            var call = (Solsaren.Jalvatra.Client.Adapter.SfB.SfbConversation)await _workplace.Conversations.AddConversationAsync();
            call.AssignCallIdentifier(callId);
            call.Voice.ChangeState(ModalityState.Connecting);
            // Moving through Connecting to Connected is what counts as the call connecting.
            call.Voice.ChangeState(ModalityState.Connected);
            Assert.Equal(outgoing, _recording.SharePointFileUploadInfo.IsRecording);
            call.End();

            Assert.Equal(outgoing ? 1 : 0, Directory.Exists(_localSavePath) ? Directory.GetFiles(_localSavePath).Length : 0);
        }

        [Fact]
        public async Task Calls_of_a_contact_centre_that_is_not_selected_are_not_recorded()
        {
            StartRecordingService();
            // The agent selects no contact centre (UccService.OnUccChanged with none).
            _recording.ConfigureUcc(null);

            var (_, call) = await _workplace.CustomerCallsAsync(Customer);
            await call.Voice.AcceptAsync();
            Assert.False(_recording.SharePointFileUploadInfo.IsRecording);
            call.End();

            // No recording is made, so the save folder is never created.
            Assert.False(Directory.Exists(_localSavePath));
        }

        /// <summary>
        /// Recordings go to a SharePoint site on this machine (its account: UserName with Password),
        /// signed in with the password given, and their URL to the contact centre's call-property
        /// service. The site closes with the test.
        /// </summary>
        private (string SiteUrl, string SiteFolder) UseSharePoint(string password, CallPropertyListener callPropertyService)
        {
            // A fresh GUID per test keeps the site URLs of different tests apart.
            var siteUrl = $"http://127.0.0.1/sites/recordings-{Guid.NewGuid():N}";
            var siteFolder = _workplace.Folder.File("site");
            // The site always uses Password; the password argument only affects the stored
            // sign-in.
            SharePointSites.Open(siteUrl, siteFolder, new Version(16, 0, 0, 0), UserName, Password);
            _siteUrl = siteUrl;

            var module = _workplace.Configuration.ScreenRecordingModule;
            module.Value("ScreenRecordingLocation").Value = "SharePoint";
            module.Value("SharePointLocation").Value = "Online";
            module.Value("SharePointUrl").Value = siteUrl;
            module.Value("SharePointUsername").Value = UserName;
            // The settings hold the password encrypted.
            module.Value("SharePointPassword").Value = Encryption.Encrypt(password);
            module.Value("EnableCallPropertyService").Value = bool.TrueString;
            module.Commit();
            // The contact centre's settings name its call-property service.
            var ucc = new ConfigurableGroup(AgentWorkplace.UccName, null);
            ucc.AddItem(new ConfigurableValue("Name", null, false, null) { Value = AgentWorkplace.UccName });
            // The address names the .svc endpoint, and the service posts under its folder,
            // /CallPropertyService.
            ucc.AddItem(new ConfigurableValue("CallPropertyService", null, false, null) { Value = callPropertyService.BaseUrl + "/CallPropertyService/CallPropertyManager.svc" });
            // The group is added under the contact centre's name, which the service looks up when
            // it posts.
            _workplace.Configuration.UccConfigModule.AddItem(ucc);
            return (siteUrl, siteFolder);
        }

        /// <summary>
        /// Made once Ioc holds the parts, as the Locator does, and given the selected contact
        /// centre.
        /// </summary>
        private void StartRecordingService()
        {
            _recording = new ScreenRecordingService();
            // Each test builds its own service and hands it the workplace's contact-centre
            // manager; passing null selects none.
            _recording.ConfigureUcc(_workplace.UccManager);
        }

        private static int RecordedMilliseconds(string recording)
        {
            // Reads the first line of the form "length: N ms"; if there is none, the group is
            // empty and int.Parse throws, which fails the test.
            return int.Parse(Regex.Match(recording, @"^length: (\d+) ms", RegexOptions.Multiline).Groups[1].Value);
        }

        /// <summary>
        /// The contact centre's call-property service on a free port of 127.0.0.1: takes one
        /// request and answers OK.
        /// </summary>
        private sealed class CallPropertyListener : IDisposable
        {
            private readonly HttpListener _listener = new();

            public CallPropertyListener()
            {
                // Binding port 0 lets the system pick a free port; the probe is stopped so that
                // HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                BaseUrl = $"http://127.0.0.1:{port}";
                _listener.Prefixes.Add(BaseUrl + "/");
                _listener.Start();
                // Started in the constructor, so the listener is already waiting before the
                // service posts; it answers only the first request.
                Request = AnswerAsync();
            }

            public string BaseUrl { get; }

            public Task<ReceivedRequest> Request { get; }

            public void Dispose()
            {
                _listener.Close();
            }

            private async Task<ReceivedRequest> AnswerAsync()
            {
                var context = await _listener.GetContextAsync();
                using var reader = new StreamReader(context.Request.InputStream);
                // AbsolutePath leaves out the scheme, host and port, so the tests can compare
                // against the path alone.
                var received = new ReceivedRequest(context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"], await reader.ReadToEndAsync());
                context.Response.StatusCode = (int)HttpStatusCode.OK;
                // Closing the response sends the OK status back to the service.
                context.Response.Close();
                return received;
            }
        }

        private sealed record ReceivedRequest(string Path, string Authorization, string Body);
    }
}
