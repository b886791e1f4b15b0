#region

#endregion

namespace Solsaren.Jalvatra.Snapper.Service.ScreenRecordingService;

/// <summary>
///     A class that contains information about the file upload to SharePoint.
/// </summary>
public class SharePointFileUploadInfo
{
    /// <summary>
    ///     The upload process.
    /// </summary>
    public string UploadProcess { get; set; }

    /// <summary>
    ///     Check if the file is uploading.
    /// </summary>
    public bool IsUploading { get; set; }

    /// <summary>
    ///     Check if the file is deprecated.
    ///     This means that the file is to old to be chunked.
    ///     This should be false for newer versions of SharePoint (2016 and above).
    /// </summary>
    public bool IsDeprecated { get; set; }

    /// <summary>
    ///     Check if the file is recording.
    /// </summary>
    public bool IsRecording { get; set; }

    /// <summary>
    ///    Check if the connection failed.
    /// </summary>
    public bool ConnectionFailed { get; set; }
    
    /// <summary>
    ///     The file path.
    /// </summary>
    public string FilePath { get; set; }

    /// <summary>
    ///     The library name.
    /// </summary>
    public string LibraryName { get; set; }

    /// <summary>
    ///     The file name.
    /// </summary>
    public string FileName { get; set; }

    /// <summary>
    ///     The maximum file chunk (bytes) size in megabytes for upload.
    /// </summary>
    public int FileChunkSizeInMB { get; set; }
}
