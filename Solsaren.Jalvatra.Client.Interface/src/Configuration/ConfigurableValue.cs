namespace Solsaren.Jalvatra.Configuration
{
    /// <summary>
    /// One setting, stored as text.
    /// </summary>
    public class ConfigurableValue : ConfigurableItem
    {
        private string _committedValue;
        private bool _isCommitted;

        /// <param name="name">The key.</param>
        /// <param name="description">What the setting does.</param>
        /// <param name="betaFeature">Kept as <see cref="Mandatory"/>, so a copy made from Mandatory keeps it.</param>
        /// <param name="val">The default value, and the value until one is set.</param>
        /// <param name="cache">Whether the user may change the setting (<see cref="Enabled"/>).</param>
        /// <param name="persist">Whether the user sees the setting (<see cref="Visible"/>).</param>
        public ConfigurableValue(string name, string description, bool betaFeature, string val, bool cache = true, bool persist = true)
            : base(name, description)
        {
            Mandatory = betaFeature;
            DefaultValue = val;
            Value = val;
            Enabled = cache;
            Visible = persist;
        }

        public string Value { get; set; }

        public string DefaultValue { get; }

        public bool Mandatory { get; }

        public bool Enabled { get; }

        public bool Visible { get; }

        public override bool CommitPending => !_isCommitted || !string.Equals(Value, _committedValue, System.StringComparison.Ordinal);

        internal override void AcceptChanges()
        {
            _committedValue = Value;
            _isCommitted = true;
        }

        internal override void RejectChanges()
        {
            // A value that was never committed has nothing to return to.
            if (_isCommitted)
            {
                Value = _committedValue;
            }
        }
    }
}
