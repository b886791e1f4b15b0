namespace Solsaren.Jalvatra.Client.Interface.Search
{
    /// <summary>
    /// The text to search for and how many contacts to return at most.
    /// </summary>
    public class SearchProperties
    {
        public SearchProperties(string query)
        {
            Query = query;
        }

        public string Query { get; }

        public int MaxResults { get; set; }
    }
}
