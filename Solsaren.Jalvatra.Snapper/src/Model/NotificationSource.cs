/*
 * Identifies the source of a notification by name, with an optional UCC name that defaults to
 * empty.
 */
namespace Solsaren.Jalvatra.Snapper.Model;

public class NotificationSource
{
    public NotificationSource(string name, string uccName = "")
    {
        Name = name;
        UCCName = uccName;
    }

    #region Properties

    public string Name { get; }

    public string UCCName { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Equality compares Name only, case-sensitively, and ignores UCCName. Two sources with the
    /// same name but different UCC names count as equal, for example as dictionary keys.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is not NotificationSource src)
        {
            return false;
        }

        return src.Name.Equals(Name);
    }

    public override int GetHashCode()
    {
        return Name.GetHashCode();
    }

    #endregion
}
