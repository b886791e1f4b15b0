// Stand-in for the SharePoint client (Microsoft.SharePoint.Client, CSOM), which no package source here serves: the
// calls SharePointConnector makes. The server is a site folder on this machine (Stubs.SharePoint.SharePointSites).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net;
using Stubs.SharePoint;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// The connection to one site. Calls on its objects are queued and sent together by
    /// <see cref="ExecuteQuery"/>; the first that fails stops the rest and is thrown.
    /// </summary>
    public class ClientContext : IDisposable
    {
        private readonly Uri _url;
        private readonly List<Action<Site>> _queries = new();
        private Version _serverVersion;

        public ClientContext(string webFullUrl)
        {
            _url = new Uri(webFullUrl);
            Web = new Web(this);
        }

        public ICredentials Credentials { get; set; }

        public Web Web { get; }

        /// <summary>
        /// The server's version, known once a query has been sent.
        /// </summary>
        public Version ServerVersion =>
            _serverVersion ?? throw new InvalidOperationException("The server version is not known before ExecuteQuery.");

        /// <summary>
        /// The site's own path on the server, such as "/sites/rec".
        /// </summary>
        internal string ServerRelativeUrl => Uri.UnescapeDataString(_url.AbsolutePath).TrimEnd('/');

        /// <summary>
        /// Asks for the object with the next query, which fails if it does not exist.
        /// </summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            _queries.Add(clientObject.Retrieve);
        }

        public void ExecuteQuery()
        {
            var site = Connect();
            _serverVersion = site.ServerVersion;

            var queries = _queries.ToArray();
            _queries.Clear();

            foreach (var query in queries)
            {
                query(site);
            }
        }

        public void Dispose()
        {
            _queries.Clear();
        }

        internal void AddQuery(Action<Site> query)
        {
            _queries.Add(query);
        }

        /// <summary>
        /// The site, if it is served and lets these credentials in.
        /// </summary>
        internal Site Connect()
        {
            var site = SharePointSites.Find(_url)
                       ?? throw new WebException($"The remote server returned an error: (404) Not Found. {_url}",
                           WebExceptionStatus.ProtocolError);

            if (!site.Accepts(Credentials))
            {
                throw new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);
            }

            return site;
        }
    }
}
