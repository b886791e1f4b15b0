namespace Solsaren.Jalvatra.Configuration
{
    /// <summary>
    /// What a commit did to an item. The program's listeners test a changed value under many
    /// names; each of them is the one change a commit reports for it, <see cref="Modify"/>.
    /// </summary>
    public enum UpdateType
    {
        Add,
        Remove,
        Modify,
        Update = Modify,
        Updated = Modify,
        UPDATE = Modify,
        Change = Modify,
        ValueUpdate = Modify,
        Value = Modify,
        ItemValueChanged = Modify,
        Replace = Modify,
        Insert = Modify,
        Added = Modify
    }
}
