namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    /// One arrow of the strip the wrap-up view draws along its countdown; WrapupViewModel holds a
    /// fixed row of them, and the view's template draws each.
    /// </summary>
    public class WrapupArrow
    {
    }
}
