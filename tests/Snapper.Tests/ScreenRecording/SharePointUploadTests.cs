/*
 * These xUnit tests run SharePointConnector.UploadFile against a stub SharePoint site. Each test
 * gets its own site URL, backed by a subfolder of a temp folder. The constructor puts a fresh
 * configuration service in the program's container, attaches an in-memory log appender and
 * collects header notifications, and Dispose undoes all three. Each test opens the site with a
 * server version and the accepted credentials, commits the screen recording settings through
 * Configure, and writes a random recording. It then checks the returned URL, the bytes that reach
 * the site folder, the connector's upload info, the logged progress and the notices.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Microsoft.Extensions.DependencyInjection;
using Snapper.Tests.Configuration;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration.Migrations;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Model;
using ProgramStrings = Solsaren.Jalvatra.Snapper.Resources.Properties.Resources;
using Solsaren.Jalvatra.Snapper.Service.ScreenRecordingService;
using Stubs.SharePoint;
using Xunit;

namespace Snapper.Tests.ScreenRecording
{
    /// <summary>
    /// A finished recording goes to the SharePoint site of the screen recording settings: into its
    /// library, in chunks on a current server and whole on an older one. Without a site or working
    /// credentials the upload stops with the "connection failed" notice, whose retry button uploads
    /// again once the settings are mended.
    /// </summary>
    public class SharePointUploadTests : IDisposable
    {
        /// <summary>
        /// The library the recordings go into, which becomes a subfolder of the site folder.
        /// </summary>
        private const string Library = "Recordings";
        /// <summary>
        /// The only credentials the stub site is opened with, so any other user name or password is
        /// refused.
        /// </summary>
        private const string UserName = "recorder@contoso.test";
        private const string Password = "Rec0rd!ngs";

        /// <summary>
        /// Holds the configuration file, the site folder and the recordings, and is deleted in
        /// Dispose.
        /// </summary>
        private readonly TempFolder _folder = new();
        private readonly ConfigurationService _configuration = new();
        /// <summary>
        /// The messenger handler appends to this list under a lock.
        /// </summary>
        private readonly List<HeaderNotificationMessage> _notices = new();
        /// <summary>
        /// Every connector a test makes, so that Dispose can unregister each one from the shared
        /// messenger; otherwise a retry feedback sent in a later test could reach it.
        /// </summary>
        private readonly List<SharePointConnector> _connectors = new();
        private readonly MemoryAppender _log = new();
        /// <summary>
        /// A new GUID for each test instance keeps stub sites of different tests from sharing an
        /// address.
        /// </summary>
        private readonly string _siteUrl = $"http://127.0.0.1/sites/recordings-{Guid.NewGuid():N}";
        private readonly string _siteFolder;

        public SharePointUploadTests()
        {
            _siteFolder = _folder.File("site");

            // The configuration lives inside the temp folder, and its directory is created before
            // any Commit writes to it.
            _configuration.Initialize(_folder.File(Path.Combine("Talririx", "Snapper", "config.xml")), new SnapperMigration());
            _configuration.CreateConfigDirectory();
            // The connector takes the configuration service from the program's container.
            TestServices.Set<IConfigurationService>(_configuration);

            // The progress of each chunk shows only in the connector's log.
            var repository = (Hierarchy)LogManager.GetRepository(typeof(Solsaren.Jalvatra.Generic.Logger).Assembly);
            // Chunk progress is read back from this appender in the chunked upload test.
            repository.Root.AddAppender(_log);
            repository.Configured = true;

            // Registered under this instance, so UnregisterAll in Dispose removes exactly this
            // handler.
            WeakReferenceMessenger.Default.Register<HeaderNotificationMessage>(this, (_, notice) =>
            {
                lock (_notices)
                {
                    _notices.Add(notice);
                }
            });
        }

        public void Dispose()
        {
            ((Hierarchy)LogManager.GetRepository(typeof(Solsaren.Jalvatra.Generic.Logger).Assembly)).Root.RemoveAppender(_log);
            WeakReferenceMessenger.Default.UnregisterAll(this);
            foreach (var connector in _connectors)
            {
                WeakReferenceMessenger.Default.UnregisterAll(connector);
            }

            // Closes the stub site before its folder is deleted with the temp folder.
            SharePointSites.Close(_siteUrl);
            _folder.Dispose();
        }

        /// <summary>
        /// With 1 MB chunks, 40,000 bytes fit in one piece and log only 100%. The second case is
        /// 2,621,440 bytes: after 1,048,576 bytes it logs 40%, after 2,097,152 bytes 80%, then
        /// 100%.
        /// </summary>
        [Theory]
        [InlineData(40_000, false, "100%")]
        [InlineData(2 * 1024 * 1024 + 512 * 1024, true, "40% 80% 100%")]
        public async Task A_recording_is_uploaded_in_chunks_into_the_library_and_its_url_returned(int size, bool libraryExists, string progress)
        {
            // Server version 16 counts as current, so the chunked path is taken and IsDeprecated
            // stays false.
            SharePointSites.Open(_siteUrl, _siteFolder, new Version(16, 0, 0, 0), UserName, Password);
            if (libraryExists)
            {
                // The library holds an older upload of the same name, which the recording replaces.
                Directory.CreateDirectory(Path.Combine(_siteFolder, Library));
                File.WriteAllText(Path.Combine(_siteFolder, Library, "call-1.mp4"), "an older upload");
            }

            // The password is stored encrypted, as the settings page stores it; the plain form
            // fails in the connection test below.
            Configure("Online", _siteUrl, UserName, Encryption.Encrypt(Password));
            var recording = Recording("call-1.mp4", size);
            var connector = NewConnector();

            // 1 MB chunks: the larger recording takes three (start, continue, finish), each logged
            // with the share uploaded so far.
            var url = await connector.UploadFile(recording, Library, "call-1.mp4", 1);

            // The returned URL is the site URL, the library and the file name, joined with
            // slashes.
            Assert.Equal($"{_siteUrl}/{Library}/call-1.mp4", url);
            Assert.Equal(File.ReadAllBytes(recording), File.ReadAllBytes(Path.Combine(_siteFolder, Library, "call-1.mp4")));
            Assert.False(connector.SharePointFileUploadInfo.IsDeprecated);
            Assert.False(connector.SharePointFileUploadInfo.IsUploading);
            Assert.Equal("100%", connector.SharePointFileUploadInfo.UploadProcess);
            // Keeps only the connector's messages that contain the progress marker, takes the text
            // after that marker, and joins the pieces with spaces.
            Assert.Equal(progress, string.Join(" ", _log.GetEvents()
                .Where(e => e.LoggerName == nameof(SharePointConnector))
                .Select(e => e.RenderedMessage)
                .Where(m => m.Contains("Upload progress: "))
                .Select(m => m.Substring(m.IndexOf("Upload progress: ") + "Upload progress: ".Length))));
            Assert.Empty(_notices);
        }

        [Fact]
        public async Task An_older_server_gets_the_recording_whole_in_a_library_made_for_it()
        {
            // Version 15 makes the connector treat the server as older. No library folder exists
            // beforehand, so the upload must create it.
            SharePointSites.Open(_siteUrl, _siteFolder, new Version(15, 0, 0, 0), UserName, Password);
            Configure("Onpremise", _siteUrl, UserName, Encryption.Encrypt(Password));
            // At 4 MB the recording is bigger than the 1 MB chunk size, yet it is expected to
            // arrive whole.
            var recording = Recording("call-2.mp4", 4 * 1024 * 1024);
            var connector = NewConnector();

            var url = await connector.UploadFile(recording, Library, "call-2.mp4", 1);

            Assert.Equal($"{_siteUrl}/{Library}/call-2.mp4", url);
            Assert.Equal(File.ReadAllBytes(recording), File.ReadAllBytes(Path.Combine(_siteFolder, Library, "call-2.mp4")));
            Assert.True(connector.SharePointFileUploadInfo.IsDeprecated);
            Assert.False(connector.SharePointFileUploadInfo.IsUploading);
            Assert.Empty(_notices);
        }

        /// <summary>
        /// Each case breaks one thing: an empty user name and password, a password the site
        /// refuses, a password stored in plain text, or an empty site URL.
        /// </summary>
        [Theory]
        [InlineData("", "", true, true)]           // no credentials
        [InlineData(UserName, "wrong", true, true)] // a password the site refuses
        [InlineData(UserName, Password, false, true)] // a password stored unencrypted
        [InlineData(UserName, Password, true, false)] // no site
        public async Task Without_a_site_or_working_credentials_the_upload_stops_with_the_retry_notice(string userName, string password, bool encrypted, bool withSite)
        {
            SharePointSites.Open(_siteUrl, _siteFolder, new Version(16, 0, 0, 0), UserName, Password);
            // The password is encrypted only when the case asks for it and it is not empty, so the
            // empty case stores an empty string.
            Configure("Online", withSite ? _siteUrl : string.Empty, userName,
                encrypted && password.Length > 0 ? Encryption.Encrypt(password) : password);
            var recording = Recording("call-3.mp4", 1000);
            var connector = NewConnector();

            var url = await connector.UploadFile(recording, Library, "call-3.mp4");

            Assert.Equal(string.Empty, url);
            // A failed connection must not leave a library folder behind on the site.
            Assert.False(Directory.Exists(Path.Combine(_siteFolder, Library)));
            Assert.True(connector.SharePointFileUploadInfo.ConnectionFailed);
            var notice = Assert.Single(_notices);
            Assert.Equal(NotificationType.Error, notice.Type);
            Assert.Equal(ProgramStrings.SharePoint_ConnectionFailed, notice.Text);
            // The notice's source names the retry action that the last test triggers by sending
            // feedback.
            Assert.Equal("ConfirmRetrySharePointConnection", Assert.IsType<NotificationSource>(notice.NotificationSource).Name);
        }

        [Fact]
        public async Task Once_the_settings_are_mended_the_notices_retry_uploads_the_recording()
        {
            SharePointSites.Open(_siteUrl, _siteFolder, new Version(16, 0, 0, 0), UserName, Password);
            // The first upload fails because there is no site and the password is wrong, which
            // raises the retry notice.
            Configure("Online", string.Empty, UserName, Encryption.Encrypt("wrong"));
            var recording = Recording("call-4.mp4", 1000);
            var connector = NewConnector();
            Assert.Equal(string.Empty, await connector.UploadFile(recording, Library, "call-4.mp4"));
            var notice = Assert.Single(_notices);

            // The settings page commits the site and the new password; the user presses retry.
            var module = _configuration.ScreenRecordingModule;
            module.Value("SharePointUrl").Value = _siteUrl;
            module.Value("SharePointPassword").Value = Encryption.Encrypt(Password);
            module.Commit();
            // Sending feedback with the notice's own source acts as pressing its retry button, and
            // the connector uploads again with the newly committed settings.
            WeakReferenceMessenger.Default.Send(new HeaderNotificationFeedbackMessage(notice.NotificationSource));

            var uploaded = Path.Combine(_siteFolder, Library, "call-4.mp4");
            var clock = Stopwatch.StartNew();
            // Waits in 50 ms steps, for at most 15 seconds, while the connector reports it is
            // still uploading.
            while (connector.SharePointFileUploadInfo.IsUploading && clock.Elapsed < TimeSpan.FromSeconds(15))
            {
                Thread.Sleep(50);
            }

            Assert.False(connector.SharePointFileUploadInfo.IsUploading);
            Assert.Equal(File.ReadAllBytes(recording), File.ReadAllBytes(uploaded));
            // The retry succeeds without raising a second notice.
            Assert.Single(_notices);
        }

        /// <summary>
        /// The screen recording settings as the settings page commits them.
        /// </summary>
        private void Configure(string location, string url, string userName, string storedPassword)
        {
            // Sets the four SharePoint values of the screen recording module; they take effect
            // only after Commit.
            var module = _configuration.ScreenRecordingModule;
            module.Value("SharePointLocation").Value = location;
            module.Value("SharePointUrl").Value = url;
            module.Value("SharePointUsername").Value = userName;
            module.Value("SharePointPassword").Value = storedPassword;
            module.Commit();
        }

        private SharePointConnector NewConnector()
        {
            var connector = new SharePointConnector();
            _connectors.Add(connector);

            return connector;
        }

        private string Recording(string name, int size)
        {
            // The Random is seeded with the size, so the same size always yields the same bytes
            // and a failure can be reproduced.
            var content = new byte[size];
            new Random(size).NextBytes(content);

            var path = _folder.File(name);
            File.WriteAllBytes(path, content);

            return path;
        }
    }
}
