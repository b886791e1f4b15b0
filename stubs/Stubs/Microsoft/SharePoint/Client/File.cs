// Stand-in for the SharePoint client (Microsoft.SharePoint.Client, CSOM), which no package source here serves: a file
// of the site, its upload in chunks (StartUpload, ContinueUpload, FinishUpload) and the direct upload of older servers
// (SaveBinaryDirect).
using System;
using System.IO;
using Stubs.SharePoint;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// A file of the site. A chunked upload gathers its chunks apart from the file and puts them in
    /// its place only when it is finished; until then the file keeps what it had.
    /// </summary>
    public class File : ClientObject
    {
        private readonly string _serverRelativeUrl;

        internal File(ClientContext context, string serverRelativeUrl) : base(context)
        {
            _serverRelativeUrl = serverRelativeUrl;
        }

        /// <summary>
        /// Begins an upload with its first chunk; the result is the number of bytes uploaded, the
        /// offset of the next chunk.
        /// </summary>
        public ClientResult<long> StartUpload(Guid uploadId, Stream stream)
        {
            var content = ReadAll(stream);
            var result = new ClientResult<long>();

            Context.AddQuery(site =>
            {
                Retrieve(site);
                Directory.CreateDirectory(site.UploadsFolder);

                var upload = UploadPath(site, uploadId);
                System.IO.File.WriteAllBytes(upload, content);
                result.Value = new FileInfo(upload).Length;
            });

            return result;
        }

        /// <summary>
        /// Adds a chunk at <paramref name="fileOffset"/>, which must be the number of bytes uploaded
        /// so far; the result is the new offset.
        /// </summary>
        public ClientResult<long> ContinueUpload(Guid uploadId, long fileOffset, Stream stream)
        {
            var content = ReadAll(stream);
            var result = new ClientResult<long>();

            Context.AddQuery(site => result.Value = Append(site, uploadId, fileOffset, content));

            return result;
        }

        /// <summary>
        /// Adds the last chunk and puts the uploaded bytes in the file's place.
        /// </summary>
        public File FinishUpload(Guid uploadId, long fileOffset, Stream stream)
        {
            var content = ReadAll(stream);

            Context.AddQuery(site =>
            {
                Append(site, uploadId, fileOffset, content);
                System.IO.File.Move(UploadPath(site, uploadId), site.MapPath(_serverRelativeUrl), true);
            });

            return this;
        }

        /// <summary>
        /// Uploads the whole file at once, straight away, into a folder that exists.
        /// </summary>
        public static void SaveBinaryDirect(ClientContext context, string serverRelativeUrl, Stream stream, bool overwriteIfExists)
        {
            var site = context.Connect();
            var path = site.MapPath(serverRelativeUrl);

            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                throw new InvalidOperationException($"The folder of '{serverRelativeUrl}' does not exist.");
            }

            if (System.IO.File.Exists(path) && !overwriteIfExists)
            {
                throw new InvalidOperationException($"'{serverRelativeUrl}' exists already.");
            }

            using var file = new FileStream(path, FileMode.Create, FileAccess.Write);
            stream.CopyTo(file);
        }

        internal override void Retrieve(Site site)
        {
            if (!System.IO.File.Exists(site.MapPath(_serverRelativeUrl)))
            {
                throw new FileNotFoundException($"'{_serverRelativeUrl}' does not exist.");
            }
        }

        internal static byte[] ReadAll(Stream stream)
        {
            using var memory = new MemoryStream();
            stream?.CopyTo(memory);

            return memory.ToArray();
        }

        internal static void Write(string path, byte[] content, bool overwrite)
        {
            if (System.IO.File.Exists(path) && !overwrite)
            {
                throw new InvalidOperationException($"'{path}' exists already.");
            }

            System.IO.File.WriteAllBytes(path, content);
        }

        private long Append(Site site, Guid uploadId, long fileOffset, byte[] content)
        {
            Retrieve(site);

            var upload = UploadPath(site, uploadId);
            if (!System.IO.File.Exists(upload))
            {
                throw new InvalidOperationException($"There is no upload {uploadId} of '{_serverRelativeUrl}'.");
            }

            using var stream = new FileStream(upload, FileMode.Append, FileAccess.Write);
            if (stream.Length != fileOffset)
            {
                throw new InvalidOperationException(
                    $"The upload of '{_serverRelativeUrl}' is at {stream.Length} bytes, not at {fileOffset}.");
            }

            stream.Write(content, 0, content.Length);

            return stream.Length;
        }

        private static string UploadPath(Site site, Guid uploadId)
        {
            return Path.Combine(site.UploadsFolder, uploadId.ToString("N"));
        }
    }
}
