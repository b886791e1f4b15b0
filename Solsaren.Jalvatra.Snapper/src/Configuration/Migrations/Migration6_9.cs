/*
 * Moves modules between 6.8 and 6.9 without changing any item. Each direction only stamps its
 * version, calls OnMigrated and returns true, so the version chain has a step from 6.8 to 6.9.
 */
using System;
using Solsaren.Jalvatra.Configuration;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations
{
    public class Migration6_9 : MigrationBase
    {
        public Migration6_9()
        {
            this.Up = new Version(6, 9, 0, 0);
            this.UpFunc = this.UpFuncPrivate;
            this.Down = new Version(6, 8, 0, 0);
            this.DownFunc = this.DownFuncPrivate;
        }

        private bool UpFuncPrivate(ConfigModule configModule)
        {
            configModule.Version = this.Up;

            this.OnMigrated();
            return true;
        }

        private bool DownFuncPrivate(ConfigModule configModule)
        {
            configModule.Version = this.Down;

            this.OnMigrated();
            return true;
        }
    }
}
