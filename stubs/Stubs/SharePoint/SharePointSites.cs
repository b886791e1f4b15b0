// Stand-in for the SharePoint server that the SharePoint client (Microsoft.SharePoint.Client, see
// stubs/Stubs/Microsoft/SharePoint/Client) talks to: each site opened here is a folder on this machine, with a server
// version and one account that may sign in. A site URL at which no site was opened answers as an unknown server would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;

namespace Stubs.SharePoint
{
    /// <summary>
    /// The sites this machine serves. A test (or an example) opens one to play the server's part.
    /// </summary>
    public static class SharePointSites
    {
        private static readonly Dictionary<string, Site> _sites = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Serves <paramref name="siteUrl"/> from <paramref name="folder"/>: each library is a folder
        /// in it and each file a file in that. The site reports <paramref name="serverVersion"/> and
        /// lets in only <paramref name="userName"/> with <paramref name="password"/>.
        /// </summary>
        public static void Open(string siteUrl, string folder, Version serverVersion, string userName, string password)
        {
            Directory.CreateDirectory(folder);

            lock (_sites)
            {
                _sites[Key(new Uri(siteUrl))] = new Site(new Uri(siteUrl), Path.GetFullPath(folder), serverVersion, userName, password);
            }
        }

        /// <summary>
        /// Stops serving <paramref name="siteUrl"/>; its folder stays.
        /// </summary>
        public static void Close(string siteUrl)
        {
            lock (_sites)
            {
                _sites.Remove(Key(new Uri(siteUrl)));
            }
        }

        internal static Site Find(Uri siteUrl)
        {
            lock (_sites)
            {
                return _sites.TryGetValue(Key(siteUrl), out var site) ? site : null;
            }
        }

        private static string Key(Uri url)
        {
            return $"{url.Scheme}://{url.Authority}{Uri.UnescapeDataString(url.AbsolutePath).TrimEnd('/')}";
        }
    }

    /// <summary>
    /// One site: where its files are, what it reports and whom it lets in.
    /// </summary>
    internal sealed class Site
    {
        private readonly Uri _url;
        private readonly string _userName;
        private readonly string _password;

        internal Site(Uri url, string folder, Version serverVersion, string userName, string password)
        {
            _url = url;
            Folder = folder;
            ServerVersion = serverVersion;
            _userName = userName;
            _password = password;
        }

        internal string Folder { get; }

        internal Version ServerVersion { get; }

        /// <summary>
        /// The folder that holds the uploads still in progress.
        /// </summary>
        internal string UploadsFolder => Path.Combine(Folder, ".uploads");

        internal bool Accepts(ICredentials credentials)
        {
            var credential = credentials?.GetCredential(_url, "Basic");

            return credential != null
                   && string.Equals(credential.UserName, _userName, StringComparison.OrdinalIgnoreCase)
                   && credential.Password == _password;
        }

        /// <summary>
        /// The local path of a server-relative URL such as "/sites/rec/Library/file.mp4".
        /// </summary>
        internal string MapPath(string serverRelativeUrl)
        {
            var sitePath = SplitPath(_url.AbsolutePath);
            var path = SplitPath(serverRelativeUrl);

            if (path.Length <= sitePath.Length
                || !sitePath.SequenceEqual(path.Take(sitePath.Length), StringComparer.OrdinalIgnoreCase)
                || path.Any(segment => segment == "." || segment == ".."))
            {
                throw new InvalidOperationException($"'{serverRelativeUrl}' is not in the site '{_url}'.");
            }

            return Path.Combine(new[] { Folder }.Concat(path.Skip(sitePath.Length)).ToArray());
        }

        private static string[] SplitPath(string url)
        {
            return Uri.UnescapeDataString(url).Split('/', StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
