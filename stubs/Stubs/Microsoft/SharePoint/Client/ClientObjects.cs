// Stand-in for the SharePoint client (Microsoft.SharePoint.Client, CSOM), which no package source here serves: the
// site's lists (document libraries), folders and file collections that SharePointConnector uses.
using System;
using System.IO;
using Stubs.SharePoint;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// An object on the server, reached through a <see cref="ClientContext"/>.
    /// </summary>
    public abstract class ClientObject
    {
        internal ClientObject(ClientContext context)
        {
            Context = context;
        }

        internal ClientContext Context { get; }

        /// <summary>
        /// Run by the query that loads the object: fails if it does not exist.
        /// </summary>
        internal virtual void Retrieve(Site site)
        {
        }
    }

    /// <summary>
    /// A value the server returns, known once the query has been sent.
    /// </summary>
    public class ClientResult<T>
    {
        public T Value { get; internal set; }
    }

    /// <summary>
    /// The site.
    /// </summary>
    public class Web : ClientObject
    {
        internal Web(ClientContext context) : base(context)
        {
            Lists = new ListCollection(context);
        }

        public ListCollection Lists { get; }

        public File GetFileByServerRelativeUrl(string serverRelativeUrl)
        {
            return new File(Context, serverRelativeUrl);
        }
    }

    /// <summary>
    /// The lists of the site; a document library is a folder of the site named by its title.
    /// </summary>
    public class ListCollection : ClientObject
    {
        internal ListCollection(ClientContext context) : base(context)
        {
        }

        /// <summary>
        /// The list of that title; whether there is one shows when it is loaded or used.
        /// </summary>
        public List GetByTitle(string title)
        {
            return new List(Context, title);
        }

        /// <summary>
        /// Creates the list with the next query; fails if there is one of that title.
        /// </summary>
        public List Add(ListCreationInformation parameters)
        {
            var list = new List(Context, parameters.Title);

            Context.AddQuery(site =>
            {
                var path = site.MapPath(list.RootFolder.ServerRelativeUrl);
                if (Directory.Exists(path))
                {
                    throw new InvalidOperationException($"A list with the title '{parameters.Title}' already exists.");
                }

                Directory.CreateDirectory(path);
            });

            return list;
        }
    }

    /// <summary>
    /// A list of the site.
    /// </summary>
    public class List : ClientObject
    {
        internal List(ClientContext context, string title) : base(context)
        {
            RootFolder = new Folder(context, $"{context.ServerRelativeUrl}/{title}");
        }

        public Folder RootFolder { get; }

        internal override void Retrieve(Site site)
        {
            RootFolder.Retrieve(site);
        }
    }

    /// <summary>
    /// A folder of the site.
    /// </summary>
    public class Folder : ClientObject
    {
        internal Folder(ClientContext context, string serverRelativeUrl) : base(context)
        {
            ServerRelativeUrl = serverRelativeUrl;
            Files = new FileCollection(this);
        }

        public string ServerRelativeUrl { get; }

        public FileCollection Files { get; }

        internal override void Retrieve(Site site)
        {
            if (!Directory.Exists(site.MapPath(ServerRelativeUrl)))
            {
                throw new InvalidOperationException($"'{ServerRelativeUrl}' does not exist.");
            }
        }
    }

    /// <summary>
    /// The files of a folder.
    /// </summary>
    public class FileCollection : ClientObject
    {
        private readonly Folder _folder;

        internal FileCollection(Folder folder) : base(folder.Context)
        {
            _folder = folder;
        }

        /// <summary>
        /// Writes the file with the next query. Its URL is the folder's plus the given name, or the
        /// given server-relative URL.
        /// </summary>
        public File Add(FileCreationInformation parameters)
        {
            var url = parameters.Url.StartsWith("/") ? parameters.Url : $"{_folder.ServerRelativeUrl}/{parameters.Url}";
            var content = File.ReadAll(parameters.ContentStream);
            var overwrite = parameters.Overwrite;

            Context.AddQuery(site =>
            {
                _folder.Retrieve(site);
                File.Write(site.MapPath(url), content, overwrite);
            });

            return new File(Context, url);
        }
    }
}
