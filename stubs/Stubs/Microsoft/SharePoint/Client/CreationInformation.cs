// Stand-in for the SharePoint client (Microsoft.SharePoint.Client, CSOM), which no package source here serves: what a
// new list or file is made from.
using System.IO;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// A new list: its title and kind (101 is a document library).
    /// </summary>
    public class ListCreationInformation
    {
        public string Title { get; set; }

        public int TemplateType { get; set; }
    }

    /// <summary>
    /// A new file: its URL, its content and whether it replaces a file of that URL.
    /// </summary>
    public class FileCreationInformation
    {
        public Stream ContentStream { get; set; }

        public string Url { get; set; }

        public bool Overwrite { get; set; }
    }
}
