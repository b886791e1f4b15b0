/*
 * View model for one keypad key: the digit it types and the letters shown with it, each raising a
 * change notification when set.
 */
using System.Collections.Generic;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.GUI.Components.ViewModel
{
    public class NumpadItem : NotifyPropertyChangedBase
    {
        private char _number;
        private IEnumerable<char> _characters;

        public char Number
        {
            get => _number;
            set
            {
                _number = value;
                NotifyPropertyChanged(nameof(Number));
            }
        }

        public IEnumerable<char> Characters
        {
            get => _characters;
            set
            {
                _characters = value;
                NotifyPropertyChanged(nameof(Characters));
            }
        }

        /// <summary>
        /// Writes the backing fields directly, so construction raises no change notifications; the
        /// sequence is stored as given.
        /// </summary>
        public NumpadItem(char number, IEnumerable<char> chars)
        {
            _number = number;
            _characters = chars;
        }
    }
}
