using System;

namespace Solsaren.Jalvatra.Configuration.Migrations
{
    /// <summary>
    /// One step between two configuration versions: <see cref="UpFunc"/> brings a module from
    /// <see cref="Down"/> to <see cref="Up"/>, <see cref="DownFunc"/> takes it back. Each returns
    /// false when the module could not be moved.
    /// </summary>
    public class Migration
    {
        public Version Up { get; set; }

        public Version Down { get; set; }

        public Func<ConfigModule, bool> UpFunc { get; set; }

        public Func<ConfigModule, bool> DownFunc { get; set; }
    }
}
