/*
 * Moves a configuration module between versions 6.6 and 6.7 in either direction. The constructor
 * hands the two private functions to the base class together with the version each one stamps.
 * Both functions set the version on every module, but they change items only in the module named
 * General. There the upgrade adds an AgentOwnSkillFilter item and renames the statistics used in
 * the SlaFormula text, and the downgrade reverses both. Each function calls OnMigrated after its
 * changes and always returns true.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Solsaren.Jalvatra.Configuration;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations
{
    public class Migration6_7 : MigrationBase
    {
        private const string AGENT_OWN_SKILL_FILTER = "AgentOwnSkillFilter";
        private const string SLA_FORMULA = "SlaFormula";

        /// <summary>
        /// Up is the version the upgrade stamps and Down the one the downgrade stamps; 6.7 is also
        /// the Down version of Migration6_8, which links the two steps.
        /// </summary>
        public Migration6_7()
        {
            this.Up = new Version(6, 7, 0, 0);
            this.UpFunc = this.UpFuncPrivate;
            this.Down = new Version(6, 6, 0, 0);
            this.DownFunc = this.DownFuncPrivate;
        }

        private bool UpFuncPrivate(ConfigModule configModule)
        {
            // The version is stamped before the module name is checked, so every module other than
            // General leaves with only its version changed.
            configModule.Version = this.Up;

            if (configModule.Name.Equals("General"))
            {
                // This check ignores case, so an item already stored under any casing of the name
                // is kept as it is, and running the upgrade twice adds no second item.
                if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(AGENT_OWN_SKILL_FILTER, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    var value = new ConfigurableValue(AGENT_OWN_SKILL_FILTER, "Show agent with only the same skill as you", true, "False", true, true) { Value = "False" };
                    configModule.ConfigurableItems.Add(value);
                }

                // This lookup is case-sensitive, so a formula item stored under another casing is
                // not converted.
                var slaFormula = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(SLA_FORMULA));
                if (slaFormula != null)
                {
                    // The formula text is read from and written back to the item's Value.
                    var value = slaFormula as ConfigurableValue;
                    value.Value = this.ConvertSlaFormula(value.Value);
                }
            }

            this.OnMigrated();
            return true;
        }

        private bool DownFuncPrivate(ConfigModule configModule)
        {
            // Downgrading also stamps every module, then restores the old statistic names and
            // removes the item the upgrade added.
            configModule.Version = this.Down;

            if (configModule.Name.Equals("General"))
            {
                var slaFormula = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(SLA_FORMULA));
                if (slaFormula != null)
                {
                    var value = slaFormula as ConfigurableValue;
                    value.Value = this.ConvertSlaFormula(value.Value, true);
                }

                string[] itemsToRemove = new string[] { AGENT_OWN_SKILL_FILTER };
                foreach (var item in itemsToRemove)
                {
                    // Removal matches the name case-sensitively, unlike the case-insensitive check
                    // the upgrade uses before adding it.
                    var installedItem = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(item));
                    if (installedItem != null)
                    {
                        configModule.ConfigurableItems.Remove(installedItem);
                    }
                }
            }

            this.OnMigrated();
            return true;
        }

        /// <summary>
        /// Rewrites statistic names in the formula text with case-sensitive replacement.
        /// Set convertBack to restore the names used before 6.7.
        /// </summary>
        private string ConvertSlaFormula(string slaFormula, bool convertBack = false)
        {
            // Order matters because old and new names contain one another. Going forward, every
            // NotAccepted name is rewritten before any Accepted name: NotAcceptedInboundCallsToday
            // contains AcceptedInboundCallsToday, so the other order would turn it into
            // NotInboundAccepted. Going back, InboundMissed is restored before the bare Missed;
            // otherwise it would become InboundNotAcceptedCallsToday.
            slaFormula = !convertBack ? slaFormula.Replace("NotAcceptedInboundCallsToday", "InboundMissed") : slaFormula.Replace("InboundMissed", "NotAcceptedInboundCallsToday");
            slaFormula = !convertBack ? slaFormula.Replace("NotAcceptedOutboundCallsToday", "OutboundMissed") : slaFormula.Replace("OutboundMissed", "NotAcceptedOutboundCallsToday");
            slaFormula = !convertBack ? slaFormula.Replace("NotAcceptedDirectCallsToday", "DirectMissed") : slaFormula.Replace("DirectMissed", "NotAcceptedDirectCallsToday");
            slaFormula = !convertBack ? slaFormula.Replace("NotAcceptedCallsToday", "Missed") : slaFormula.Replace("Missed", "NotAcceptedCallsToday");

            // Going back, whole-word regex matches stop a short name from matching inside a longer
            // one. \bInboundAccepted\b skips InboundAcceptedSla1, which is restored further down,
            // and \bAccepted\b skips the Accepted inside a NotAcceptedCallsToday that was already
            // restored above.
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedInboundCallsToday", "InboundAccepted") : Regex.Replace(slaFormula, @"\bInboundAccepted\b", "AcceptedInboundCallsToday");
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedOutboundCallsToday", "OutboundAccepted") : Regex.Replace(slaFormula, @"\bOutboundAccepted\b", "AcceptedOutboundCallsToday");
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedDirectCallsToday", "DirectAccepted") : Regex.Replace(slaFormula, @"\bDirectAccepted\b", "AcceptedDirectCallsToday");
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedCallsToday", "Accepted") : Regex.Replace(slaFormula, @"\bAccepted\b", "AcceptedCallsToday");

            // Going forward, the SLA names are untouched by the call-count passes above, because
            // none of them contains a CallsToday name; for example AcceptedInboundSLA2 becomes
            // InboundAcceptedSla2 here.
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedInboundSLA1", "InboundAcceptedSla1") : slaFormula.Replace("InboundAcceptedSla1", "AcceptedInboundSLA1");
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedInboundSLA2", "InboundAcceptedSla2") : slaFormula.Replace("InboundAcceptedSla2", "AcceptedInboundSLA2");
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedInboundSLA3", "InboundAcceptedSla3") : slaFormula.Replace("InboundAcceptedSla3", "AcceptedInboundSLA3");
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedOutboundSLA1", "OutboundAcceptedSla1") : slaFormula.Replace("OutboundAcceptedSla1", "AcceptedOutboundSLA1");
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedOutboundSLA2", "OutboundAcceptedSla2") : slaFormula.Replace("OutboundAcceptedSla2", "AcceptedOutboundSLA2");
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedOutboundSLA3", "OutboundAcceptedSla3") : slaFormula.Replace("OutboundAcceptedSla3", "AcceptedOutboundSLA3");
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedDirectSLA1", "DirectAcceptedSla1") : slaFormula.Replace("DirectAcceptedSla1", "AcceptedDirectSLA1");
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedDirectSLA2", "DirectAcceptedSla2") : slaFormula.Replace("DirectAcceptedSla2", "AcceptedDirectSLA2");
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedDirectSLA3", "DirectAcceptedSla3") : slaFormula.Replace("DirectAcceptedSla3", "AcceptedDirectSLA3");
            // The bare AcceptedSLAn names come last. Going back, AcceptedSla1 occurs inside
            // InboundAcceptedSla1, so restoring it first would give InboundAcceptedSLA1 instead of
            // AcceptedInboundSLA1. Going forward, the case-sensitive match keeps the AcceptedSLA1
            // pattern from touching InboundAcceptedSla1.
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedSLA1", "AcceptedSla1") : slaFormula.Replace("AcceptedSla1", "AcceptedSLA1");
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedSLA2", "AcceptedSla2") : slaFormula.Replace("AcceptedSla2", "AcceptedSLA2");
            slaFormula = !convertBack ? slaFormula.Replace("AcceptedSLA3", "AcceptedSla3") : slaFormula.Replace("AcceptedSla3", "AcceptedSLA3");

            return slaFormula;
        }
    }
}
