/*
 * Adds a Migrated event to Migration; OnMigrated raises it and does nothing when there are no
 * subscribers.
 */
using System;
using Solsaren.Jalvatra.Configuration.Migrations;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations;
public abstract class MigrationBase : Migration
{
    public event EventHandler Migrated;
    public void OnMigrated()
    {
        Migrated?.Invoke(this, System.EventArgs.Empty);
    }
}
