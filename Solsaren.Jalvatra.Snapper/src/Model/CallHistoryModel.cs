/*
 * Plain record of one call history entry. Duration is kept as a preformatted string, and SipUri
 * and UCCName may be null.
 */
using System;
using Solsaren.Jalvatra.Snapper.Enum;

namespace Solsaren.Jalvatra.Snapper.Model;

public class CallHistoryModel
{
    #region Properties

    public CallHistoryType Category { get; set; }

    public DateTime TimeOfCall { get; set; }

    public string? Duration { get; set; }

    public string? SipUri { get; set; }

    public bool IsHandled { get; set; }

    public string? UCCName { get; set; }

    #endregion
}
