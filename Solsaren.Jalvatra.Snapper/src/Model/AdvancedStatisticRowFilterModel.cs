/*
 * Plain data row for advanced statistics: agent name, skill, modality, row type and integer
 * counters. It raises no change notifications, so a bound view does not see later edits to an
 * existing instance.
 */
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Snapper.Enum;

namespace Solsaren.Jalvatra.Snapper.Model;

public class AdvancedStatisticRowFilterModel
{
    public string? AgentDisplayNameV8 { get; set; }
    
    public string? Skill { get; set; }
    
    public ExtendedModalityType ModalityType { get; set; }
    
    public RowType RowType { get; set; }
    
    public int ActiveTime { get; set; }
    
    public int DialoguesHandled { get; set; }
    
    public int DialoguesAcceptedSla1 { get; set; }

    public int DialoguesMissed { get; set; }

    public int DialoguesQuickDropped { get; set; }

    public int Aht { get; set; }
    
    public int Sla { get; set; }
}
