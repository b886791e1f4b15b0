/*
 * Key and display text pair used as a radio button option.
 */
namespace Solsaren.Jalvatra.Snapper.Model
{
    public class RadioButtonItem
    {
        public RadioButtonItem(object key, string value)
        {
            Key = key;
            Value = value;
        }

        #region Properties

        public object Key { get; }

        public string Value { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the key's text rather than Value, so anything that shows the item through
        /// ToString displays the key.
        /// </summary>
        public override string ToString()
        {
            return Key.ToString();
        }

        #endregion
    }
}
