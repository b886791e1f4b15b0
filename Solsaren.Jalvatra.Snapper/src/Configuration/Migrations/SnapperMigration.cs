/*
 * Builds the list of eighteen configuration migrations, from Migration6_1 up to Migration8_3 in
 * the order of their version-numbered class names, and exposes it as Migrations. IsMigrated
 * records whether the newest migration, Migration8_3, has run in either direction.
 */
using System;
using System.Collections.Generic;
using Solsaren.Jalvatra.Configuration.Migrations;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations;

public class SnapperMigration
{
    public SnapperMigration()
    {
        var migration6_1 = new Migration6_1();
        var migration6_2 = new Migration6_2();
        var migration6_3 = new Migration6_3();
        var migration6_4 = new Migration6_4();
        var migration6_5 = new Migration6_5();
        var migration6_6 = new Migration6_6();
        var migration6_7 = new Migration6_7();
        var migration6_8 = new Migration6_8();
        var migration6_9 = new Migration6_9();
        var migration6_9_4 = new Migration6_9_4();
        var migration6_9_8 = new Migration6_9_8();
        var migration8_0_0 = new Migration8_0_0();
        var migration8_0_6 = new Migration8_0_6();
        var migration8_1 = new Migration8_1();
        var migration8_1_3 = new Migration8_1_3();
        var migration8_1_5 = new Migration8_1_5();
        var migration8_2 = new Migration8_2();
        var migration8_3 = new Migration8_3();
        // Only migration8_3 is subscribed, so Up or Down of any other migration leaves IsMigrated
        // unchanged.
        migration8_3.Migrated += OnMigrated;

        this.Migrations = new List<Migration>()
        {
            migration6_1,
            migration6_2,
            migration6_3,
            migration6_4,
            migration6_5,
            migration6_6,
            migration6_7,
            migration6_8,
            migration6_9,
            migration6_9_4,
            migration6_9_8,
            migration8_0_0,
            migration8_0_6,
            migration8_1,
            migration8_1_3,
            migration8_1_5,
            migration8_2,
            migration8_3
        };
    }

    public List<Migration> Migrations { get; }

    /// <summary>
    /// Starts false and nothing here resets it, so once set it stays true for this instance.
    /// </summary>
    public bool IsMigrated { get; private set; } = false;
    private void OnMigrated(object sender, System.EventArgs args)
    {
        // Runs after Migration8_3 applies its changes, because its Up and Down both call
        // OnMigrated last.
        IsMigrated = true;
    }
}
