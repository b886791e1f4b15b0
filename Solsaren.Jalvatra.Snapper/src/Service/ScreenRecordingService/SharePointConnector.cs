/*
 * Uploads a file to a SharePoint document library, using settings read from the
 * ScreenRecordingModule configuration, including a password that is stored encrypted and decrypted
 * when credentials are built. The constructor reads those settings and builds the credentials. It
 * also subscribes to configuration commits, so that changes to the location, username or password
 * rebuild the credentials, and it registers for header-notification feedback. UploadFile records
 * its arguments and its progress in the shared SharePointFileUploadInfo, checks the connection and
 * makes sure the library exists. It then uploads in chunks when the server major version is 16 or
 * higher, and as a single file otherwise. A failed connection raises an error notification;
 * confirming that notification re-runs the stored upload and raises RetryUploaded on success. An
 * empty string returned from an upload means failure.
 */
#region

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SharePoint.Client;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Resources.Properties;

#endregion

namespace Solsaren.Jalvatra.Snapper.Service.ScreenRecordingService;

/// <summary>
///     Sharepoint connector class.
///     This class is used for connecting to SharePoint and uploading files.
///     The class handles the connection to the SharePoint server and with encrypted credentials.
///     When the encrypted credentials are changed it notifies and set new credentials.
/// </summary>
public class SharePointConnector
{
    private static readonly Logger _log = new(nameof(SharePointConnector));
    /// <summary>
    /// Holds either a NetworkCredential or a SharePointOnlineCredentials, depending on the
    /// configured location. It is assigned to each new ClientContext.
    /// </summary>
    private ICredentials _credentials;
    /// <summary>
    /// Set to true only after SetCredentials has built credentials from a non-empty username and
    /// password. While it is false, UploadFile sends the failure notification and does not connect.
    /// </summary>
    private bool _credentialsIsSet;
    private string _sharePointLocation;
    /// <summary>
    /// Stays true until the upload path has opened the file. The retry loop in UploadFile runs only
    /// while it is true, so failures that happen after the file is open are not retried.
    /// </summary>
    private bool _fileLocked;
    private string _sharePointPassword;
    private string _sharePointUrl;
    private string _sharePointUsername;
    /// <summary>
    /// This stream is shared by UploadFile and UploadFileSlicePerSlice, so the finally block in
    /// UploadFile can dispose the stream that either path opened.
    /// </summary>
    private FileStream _filestream;

    /// <summary>
    ///     Create a new instance of the SharePoint connector.
    ///     This class is used for connecting to SharePoint and uploading files.
    ///     The class handles the connection to the SharePoint server and with encrypted credentials.
    ///     When the encrypted credentials are changed it notifies and set new credentials.
    /// </summary>
    public SharePointConnector()
    {
        _log.Debug("ctor");
        
        // GetRequiredService throws if no IConfigurationService is registered, so the container
        // must be set up before this connector is created.
        var configModule = Ioc.Default.GetRequiredService<IConfigurationService>().ScreenRecordingModule;
        configModule.CommitUpdateEvent += OnCommitUpdateEvent;
        
        WeakReferenceMessenger.Default.Register<HeaderNotificationFeedbackMessage>(this, HeaderNotificationFeedbackAction);

        _sharePointLocation = configModule.Value("SharePointLocation").Value;
        _sharePointUrl = configModule.Value("SharePointUrl").Value;
        _sharePointUsername = configModule.Value("SharePointUsername").Value;
        _sharePointPassword = configModule.Value("SharePointPassword").Value;

        SharePointFileUploadInfo = new SharePointFileUploadInfo();
        
        // Must run after the four settings above are read, because the credentials are built from
        // them.
        SetCredentials();
    }

    /// <summary>
    ///    The upload information for the SharePoint connector.
    /// </summary>
    public SharePointFileUploadInfo SharePointFileUploadInfo { get; set; }

    /// <summary>
    ///    Raised when the retry of the connection-failed notification has uploaded the file: its path and its URL.
    /// </summary>
    public event Action<string, string> RetryUploaded;

    /// <summary>
    ///    Upload a file to the SharePoint server on a specific library.
    /// </summary>
    /// <param name="filePath"> The current file path. </param>
    /// <param name="libraryName"> The library name. </param>
    /// <param name="fileName"> The file name. </param>
    /// <param name="fileChunkSizeInMB"> The maximum file chunk (bytes) size in megabytes for upload. </param>
    /// <returns></returns>
    public async Task<string> UploadFile(string filePath, string libraryName, string fileName, int fileChunkSizeInMB = 3)
    {
        var uploadUrl = string.Empty;

        // These values are stored before any check so that HeaderNotificationFeedbackAction can
        // repeat the same upload later from SharePointFileUploadInfo alone.
        SharePointFileUploadInfo.IsDeprecated = false;
        SharePointFileUploadInfo.IsUploading = true;
        SharePointFileUploadInfo.UploadProcess = "0%";
        SharePointFileUploadInfo.ConnectionFailed = false;
        SharePointFileUploadInfo.LibraryName = libraryName;
        SharePointFileUploadInfo.FilePath = filePath;
        SharePointFileUploadInfo.FileName = fileName;
        SharePointFileUploadInfo.FileChunkSizeInMB = fileChunkSizeInMB;

        // A missing URL or missing credentials counts as a connection failure. The user gets the
        // retry notification, and the method returns an empty string.
        if (!_credentialsIsSet || string.IsNullOrEmpty(_sharePointUrl))
        {
            SendHeaderConnectionFailedNotification();

            return string.Empty;
        }

        using var ctx = new ClientContext(_sharePointUrl);
        ctx.Credentials = _credentials;

        try
        {
            _log.Info("Connecting to SharePoint with url: " + _sharePointUrl);

            // This round trip has no queued operations, so it only checks that the server can be
            // reached and authenticated. It also makes ctx.ServerVersion available for the version
            // check below.
            ctx.ExecuteQuery();
        }
        catch (Exception e)
        {
            _log.Error($"Connecting to SharePoint failed {_sharePointUsername}: {e}");

            SendHeaderConnectionFailedNotification();

            return string.Empty;
        }

        // If the library can neither be found nor created, the method returns empty without
        // sending a notification.
        if (!CreateLibrary(ctx, libraryName))
        {
            return string.Empty;
        }

        _fileLocked = true;

        var tryCounter = 0;

        _filestream = null;

        // Each pass makes one upload attempt. An exception raised while _fileLocked is still true,
        // which includes a failing list query in the chunked path, is treated as a locked file.
        // The loop then waits one second and tries again, up to 10 retries, so at most 11 attempts
        // over about ten seconds. If the chunked upload returns empty without throwing,
        // _fileLocked is already false, the loop ends, and the empty uploadUrl is returned.
        while (_fileLocked)
        {
            try
            {
                try
                {
                    if (ctx.ServerVersion.Major >= 16) //SP2016, SP2019,SPO
                    {
                        SharePointFileUploadInfo.IsDeprecated = false;

                        uploadUrl = UploadFileSlicePerSlice(filePath, libraryName, fileName, fileChunkSizeInMB, ctx);

                        if (!string.IsNullOrEmpty(uploadUrl))
                        {
                            return uploadUrl;
                        }
                    }
                    else
                    {
                        SharePointFileUploadInfo.IsDeprecated = true;

                        //Upload the file without slice by slice
                        using (_filestream = new FileStream(filePath, FileMode.Open))
                        {
                            // The file is now open, so any later exception ends the upload instead
                            // of being retried.
                            _fileLocked = false;

                            var siteUri = new Uri(_sharePointUrl);
                            // Example: for a site URL whose path is /sites/rec and a library named
                            // Videos, uploading clip.mp4 gives the destination
                            // /sites/rec/Videos/clip.mp4.
                            var serverRelativeUrl = siteUri.AbsolutePath;
                            var destinationFilePath = $"{serverRelativeUrl}/{libraryName}/{fileName}";

                            _log.Info("Trying to upload file '" + fileName + "' to SharePoint: " + destinationFilePath);

                            Microsoft.SharePoint.Client.File.SaveBinaryDirect(ctx, destinationFilePath, _filestream, true);

                            _log.Info("File '" + fileName + "' uploaded");

                            // The returned URL is built from the configured site URL, not taken
                            // from a server response.
                            uploadUrl = $"{_sharePointUrl}/{libraryName}/{fileName}";

                            SharePointFileUploadInfo.IsUploading = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (_fileLocked && tryCounter < 10 )
                    {
                        _log.Warn("File '" + fileName + "' locked, waiting for release");

                        tryCounter++;

                        await Task.Delay(1000);

                        continue;
                    }

                    _log.Error($"Upload file to SharePoint failed: {e}");
                    
                    return string.Empty;
                }
            }
            finally
            {
                // Runs on every pass, including the one that continues into a retry, so a stream
                // opened by a failed attempt is released before the next open.
                _filestream?.Dispose();
            }
        }

        return uploadUrl;
    }

    /// <summary>
    ///    Upload the file slice by slice to the SharePoint server on a specific library.
    /// </summary>
    /// <param name="filePath"> The current file path. </param>
    /// <param name="libraryName"> The library name. </param>
    /// <param name="fileName"> The file name. </param>
    /// <param name="fileChunkSizeInMB"> The maximum file chunk (bytes) size in megabytes for upload. </param>
    /// <param name="ctx"> The client context. </param>
    /// <returns></returns>
    private string UploadFileSlicePerSlice(string filePath, string libraryName, string fileName, int fileChunkSizeInMB, ClientContext ctx)
    {
        var uploadUrl = string.Empty;

        var list = ctx.Web.Lists.GetByTitle(libraryName);

        ctx.Load(list,
        l => l.RootFolder);

        ctx.Load(list.RootFolder,
        f => f.ServerRelativeUrl);

        ctx.ExecuteQuery();

        // Example: the default of 3 MB gives 3 × 1024 × 1024 = 3,145,728 bytes per chunk.
        var fileChunkSizeInBytes = fileChunkSizeInMB * 1024 * 1024;
        var fileSize = new FileInfo(filePath).Length;
        var uploadId = Guid.NewGuid();

        _filestream = null;
        // Opening with FileShare.ReadWrite lets the open succeed even while another handle has the
        // file open for writing. If the open throws, _fileLocked is still true, and UploadFile
        // retries.
        _filestream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        var br = new BinaryReader(_filestream);

        try
        {
            _fileLocked = false;

            var buffer = new byte[fileChunkSizeInBytes];

            byte[] lastBuffer = null;

            var fileoffset = 0L;
            long totalBytesRead = 0;
            int bytesRead;
            var first = true;
            var last = false;

            var siteUri = new Uri(_sharePointUrl);
            var serverRelativeUrl = siteUri.AbsolutePath;
            var destinationFilePath = $"{serverRelativeUrl}/{libraryName}/{fileName}";

            _log.Info("Trying to upload file '" + fileName + "' to SharePoint: " + destinationFilePath);

            // The last chunk is recognised only by the running total reaching the size measured
            // before the file was opened.
            while ((bytesRead = br.Read(buffer, 0, buffer.Length)) > 0)
            {
                totalBytesRead += bytesRead;

                if (totalBytesRead == fileSize)
                {
                    last = true;

                    lastBuffer = new byte[bytesRead];

                    Array.Copy(buffer, 0, lastBuffer, 0, bytesRead);
                }

                // Example: after 3 MB of a 7 MB file, 3 / 7 × 100 ≈ 42.9 is rounded to "43%".
                SharePointFileUploadInfo.UploadProcess = $"{Math.Round((double)totalBytesRead / fileSize * 100)}%";

                _log.Info("Upload progress: " + SharePointFileUploadInfo.UploadProcess);

                Microsoft.SharePoint.Client.File uploadFile;
                if (first)
                {
                    // A file that fits in one chunk is created with its content; a larger one is
                    // created empty and its content arrives through the upload session.
                    using var contentStream = last ? new MemoryStream(lastBuffer) : new MemoryStream();

                    var fci = new FileCreationInformation
                    {
                        ContentStream = contentStream,
                        Url = destinationFilePath,
                        Overwrite = true
                    };

                    uploadFile = list.RootFolder.Files.Add(fci);
                    using var memoryStream = new MemoryStream(buffer);

                    // A file that fits in one chunk already has its content, so no session is
                    // started. In that case fileoffset falls back to bytesRead.
                    var uploadResult = last ? null : uploadFile.StartUpload(uploadId, memoryStream);
                    ctx.ExecuteQuery();

                    // The offset returned by the server is where the next ContinueUpload or
                    // FinishUpload call has to begin.
                    fileoffset = uploadResult?.Value ?? bytesRead;

                    first = false;
                }
                else
                {
                    uploadFile = ctx.Web.GetFileByServerRelativeUrl(destinationFilePath);

                    if (last)
                    {
                        using var memoryStream = new MemoryStream(lastBuffer);
                        uploadFile = uploadFile.FinishUpload(uploadId, fileoffset, memoryStream);

                        ctx.ExecuteQuery();
                    }
                    else
                    {
                        using var memoryStream = new MemoryStream(buffer);
                        var uploadResult = uploadFile.ContinueUpload(uploadId, fileoffset, memoryStream);
                        ctx.ExecuteQuery();

                        // Each ContinueUpload reports the new offset, which the next chunk uses.
                        fileoffset = uploadResult.Value;
                    }
                }
            }

            // Only a complete read sets the URL and clears IsUploading. In every other case the
            // method returns an empty string.
            if (totalBytesRead == fileSize)
            {
                uploadUrl = $"{_sharePointUrl}/{libraryName}/{fileName}";

                SharePointFileUploadInfo.IsUploading = false;

                _log.Info("File '" + fileName + "' uploaded");
            }
        }
        finally
        {
            // Disposing the BinaryReader also closes the underlying _filestream.
            br?.Dispose();
        }

        return uploadUrl;
    }
    #region Sharepoint credentials
    /// <summary>
    ///     Set the credentials to the SharePoint server.
    /// </summary>
    private void SetCredentials()
    {
        // Resetting the flag first means that a decryption or credential error leaves uploads
        // blocked rather than using stale credentials.
        _credentialsIsSet = false;

        try
        {
            if (!string.IsNullOrEmpty(_sharePointUsername) && !string.IsNullOrEmpty(_sharePointPassword))
            {
                var securePassword = new SecureString();

                // The stored password is decrypted and copied one character at a time into a
                // SecureString for the credential constructors.
                var rawPassword = Encryption.Decrypt(_sharePointPassword);

                foreach (var t in rawPassword)
                {
                    securePassword.AppendChar(t);
                }

                // The location comparison is exact and case-sensitive: only "Onpremise" and
                // "Online" select a credential type.
                if (_sharePointLocation == "Onpremise")
                {
                    _credentials = new NetworkCredential(_sharePointUsername, securePassword);
                }
                else if (_sharePointLocation == "Online")
                {
                    _credentials = new SharePointOnlineCredentials(_sharePointUsername, securePassword);
                }

                _credentialsIsSet = true;
            }
        }
        catch (Exception e)
        {
            _log.Error($"Set credentials failed: {e}");
        }
    }

    /// <summary>
    ///   Create a new library if it does not exist.
    /// <param name="ctx"> The client context. </param>
    /// <param name="libraryName"> The library name. </param>
    /// </summary>
    /// <returns></returns>
    private bool CreateLibrary(ClientContext ctx, string libraryName)
    {
        var libraryExist = false;

        // ExecuteQuery throws when no list has this title. Any exception is treated as "library
        // missing", which leads to the creation step.
        var sharePointList = ctx.Web.Lists.GetByTitle(libraryName);
        ctx.Load(sharePointList);

        try
        {
            ctx.ExecuteQuery();

            libraryExist = true;

            _log.Info("Library '" + libraryName + "' already exists");
        }
        catch
        {
            _log.Info("Library '" + libraryName + "' does not exists");

            libraryExist = false;
        }

        if (!libraryExist)
        {
            var newList = new ListCreationInformation();
            newList.Title = libraryName;
            // Template 101 is the document library template.
            newList.TemplateType = 101;

            sharePointList = ctx.Web.Lists.Add(newList);

            try
            {
                _log.Info("Creating library: " + libraryName);

                ctx.ExecuteQuery();

                _log.Info("Library created");
            }
            catch (Exception e)
            {
                _log.Error($"Error creating library: {e}");
                
                return false;
            }
        }

        // Returns true when the library already existed or was just created.
        return true;
    }

    /// <summary>
    ///     Send a header connection failed notification.
    /// </summary>
    private void SendHeaderConnectionFailedNotification()
    {
        // ConnectionFailed lets the upload state show the failure. The source name below is the
        // key that HeaderNotificationFeedbackAction matches.
        SharePointFileUploadInfo.ConnectionFailed = true;

        var notificationSource = new NotificationSource("ConfirmRetrySharePointConnection",
            string.Empty);

        var headerNotificationMessage = new HeaderNotificationMessage(NotificationType.Error,
            Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.SharePoint_ConnectionFailed,
            source: notificationSource);

        WeakReferenceMessenger.Default.Send(headerNotificationMessage);
    }

    /// <summary>
    ///     Header notification feedback action.
    /// </summary>
    private async void HeaderNotificationFeedbackAction(object recipient, HeaderNotificationFeedbackMessage message)
    {
        // Feedback for other notifications is ignored. Only a source named
        // ConfirmRetrySharePointConnection, compared without regard to case, starts a retry.
        var notificationSource = (NotificationSource)message.Target;

        if (notificationSource == null
            || !notificationSource.Name.Equals("ConfirmRetrySharePointConnection", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        await Task.Delay(500);
        
        var filePath = SharePointFileUploadInfo.FilePath;
        // The retry repeats the stored upload with the same arguments. If it fails to connect
        // again, a new notification is sent, so the user can keep retrying.
        var uploadUrl = await UploadFile(filePath,
            SharePointFileUploadInfo.LibraryName,
            SharePointFileUploadInfo.FileName,
            SharePointFileUploadInfo.FileChunkSizeInMB);

        if (!string.IsNullOrEmpty(uploadUrl))
        {
            RetryUploaded?.Invoke(filePath, uploadUrl);
        }
    }

    /// <summary>
    ///     Handle commit update event.
    /// </summary>
    /// <param name="sender"> The sender. </param>
    /// <param name="eventArgs"> The event args. </param>
    private void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
    {
        var isUpdateCredentials = false;

        // Only entries of type Updated count. The first matching entry for each setting name is
        // used.
        if (eventArgs.CommitUpdates == null || !eventArgs.CommitUpdates.Any())
        {
            return;
        }

        var sharePointLocationCommit = eventArgs.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.Updated && u.ConfigurableItem.Name.Equals("SharePointLocation", StringComparison.OrdinalIgnoreCase));

        if (sharePointLocationCommit != null)
        {
            var value = (sharePointLocationCommit.ConfigurableItem as ConfigurableValue).Value;

            if (_sharePointLocation != value)
            {
                _sharePointLocation = value;
                
                isUpdateCredentials = true;
            }
        }

        var sharePointUsernameCommit = eventArgs.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.Updated && u.ConfigurableItem.Name.Equals("SharePointUsername", StringComparison.OrdinalIgnoreCase));

        if (sharePointUsernameCommit != null)
        {
            var value = (sharePointUsernameCommit.ConfigurableItem as ConfigurableValue).Value;

            if (_sharePointUsername != value)
            {
                _sharePointUsername = value;
                
                isUpdateCredentials = true;
            }
        }
     
        var sharePointPasswordCommit = eventArgs.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.Updated && u.ConfigurableItem.Name.Equals("SharePointPassword", StringComparison.OrdinalIgnoreCase));

        if (sharePointPasswordCommit != null)
        {
            var value = (sharePointPasswordCommit.ConfigurableItem as ConfigurableValue).Value;

            if (_sharePointPassword != value)
            {
                _sharePointPassword = value;
                
                isUpdateCredentials = true;
            }
        }

        // A URL change only replaces the field, because each upload creates its own ClientContext
        // from _sharePointUrl and the credentials do not depend on it.
        var sharePointUrlCommit = eventArgs.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.Updated && u.ConfigurableItem.Name.Equals("SharePointUrl", StringComparison.OrdinalIgnoreCase));

        if (sharePointUrlCommit != null)
        {
            var value = (sharePointUrlCommit.ConfigurableItem as ConfigurableValue).Value;

            if (_sharePointUrl != value)
            {
                _sharePointUrl = value;
            }
        }

        // The credentials are rebuilt at most once, however many of the location, username and
        // password changed.
        if (isUpdateCredentials)
        {
            SetCredentials();
        }
    }
    #endregion
}
