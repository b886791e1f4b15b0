// Stand-in for the SharePoint client (Microsoft.SharePoint.Client, CSOM), which no package source here serves: the
// sign-in of a SharePoint Online account.
using System;
using System.Net;
using System.Security;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// A SharePoint Online account's name and password.
    /// </summary>
    public class SharePointOnlineCredentials : ICredentials
    {
        private readonly string _username;
        private readonly SecureString _password;

        public SharePointOnlineCredentials(string username, SecureString password)
        {
            _username = username;
            _password = password.Copy();
            _password.MakeReadOnly();
        }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return new NetworkCredential(_username, _password);
        }
    }
}
