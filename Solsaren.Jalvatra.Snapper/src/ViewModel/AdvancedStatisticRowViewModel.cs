/*
 * Holds the display values of one row in the advanced statistics view, as a V7 set and a separate
 * V8 set of properties, mostly preformatted strings plus SLA brushes. Every setter stores its
 * value and raises change notification unconditionally, so bound views update on each assignment.
 * The SLA text gets a fallback when it is read. Two rows count as equal when their Id matches, so
 * collections and lookups match rows by identity rather than by reference.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Resources.Properties;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class AdvancedStatisticRowViewModel : ObservableRecipient
    {
        #region Fields   

        #region V7

        /// <summary>
        /// This class only stores and notifies the brush; it does not derive it from the Sla value.
        /// </summary>
        private SolidColorBrush _slaColor;
        private RowType _rowType;
        private ExtendedModalityType _modalityType;
        private string _activeTime;
        private string _aht;
        private string _agentDisplayName;
        private string _uccName;
        private string _skill;
        private string _handled;
        private string _missed;
        private string _sla;

        #endregion

        #region V8

        private SolidColorBrush _slaColorV8;
        private string _dialoguesHandledV8;
        private string _dialoguesAcceptedSla1V8;
        private string _dialoguesMissedV8;
        private string _dialoguesQuickDroppedV8;
        private string _agentDisplayNameV8;

        #endregion

        #endregion

        #region Properties  

        #region V7

        /// <summary>
        /// Id is the identity key used by Equals and GetHashCode. It raises no notification.
        /// Changing it while the row sits in a hashed collection leaves the row filed under its old
        /// hash, so set it before the row is inserted.
        /// </summary>
        public Guid Id { get; set; }

        public RowType RowType
        {
            get => _rowType;
            set
            {
                _rowType = value;
                OnPropertyChanged(nameof(RowType));
            }
        }

        public ExtendedModalityType ModalityType
        {
            get => _modalityType;
            set
            {
                _modalityType = value;
                OnPropertyChanged(nameof(ModalityType));
            }
        }

        public string AgentDisplayName
        {
            get => _agentDisplayName;
            set
            {
                _agentDisplayName = value;
                OnPropertyChanged(nameof(AgentDisplayName));
            }
        }

        public string UccName
        {
            get => _uccName;
            set
            {
                _uccName = value;
                OnPropertyChanged(nameof(UccName));
            }
        }

        public string Skill
        {
            get => _skill;
            set
            {
                _skill = value;
                OnPropertyChanged(nameof(Skill));
            }
        }

        public string ActiveTime
        {
            get => _activeTime;
            set
            {
                _activeTime = value;
                OnPropertyChanged(nameof(ActiveTime));
            }
        }

        public string Handled
        {
            get => _handled;
            set
            {
                _handled = value;
                OnPropertyChanged(nameof(Handled));
            }
        }

        public string Missed
        {
            get => _missed;
            set
            {
                _missed = value;
                OnPropertyChanged(nameof(Missed));
            }
        }

        public string Aht
        {
            get => _aht;
            set
            {
                _aht = value;
                OnPropertyChanged(nameof(Aht));
            }
        }

        public string Sla
        {
            get
            {
                // A null, empty or exactly "0%" value is replaced by the localized
                // AdvStatistics_N/A text. For example, a row given "0%" reads back as that text,
                // while "0.5%" or "00%" pass through unchanged.
                if (string.IsNullOrEmpty(_sla) || _sla == "0%")
                {
                    // The replacement is written back into the field without raising notification,
                    // so later reads return it directly. If the resource lookup yields null, the
                    // next read tries the lookup again.
                    _sla = Resources.Properties.Resources.ResourceManager.GetString("AdvStatistics_N/A", CultureInfo.CurrentUICulture);
                }

                return _sla;
            }
            set
            {
                _sla = value;
                OnPropertyChanged(nameof(Sla));
            }
        }

        public SolidColorBrush SlaColor
        {
            get => _slaColor;
            set
            {
                _slaColor = value;
                OnPropertyChanged(nameof(SlaColor));
            }
        }

        #endregion

        #region V8

        public SolidColorBrush SlaColorV8
        {
            get => _slaColorV8;
            set
            {
                _slaColorV8 = value;
                OnPropertyChanged(nameof(SlaColorV8));
            }
        }

        public string DialoguesHandledV8
        {
            get => _dialoguesHandledV8;
            set
            {
                _dialoguesHandledV8 = value;
                OnPropertyChanged(nameof(DialoguesHandledV8));
            }
        }

        public string DialoguesAcceptedSla1V8
        {
            get => _dialoguesAcceptedSla1V8;
            set
            {
                _dialoguesAcceptedSla1V8 = value;
                OnPropertyChanged(nameof(DialoguesAcceptedSla1V8));
            }
        }

        public string DialoguesMissedV8
        {
            get => _dialoguesMissedV8;
            set
            {
                _dialoguesMissedV8 = value;
                OnPropertyChanged(nameof(DialoguesMissedV8));
            }
        }

        public string DialoguesQuickDroppedV8
        {
            get => _dialoguesQuickDroppedV8;
            set
            {
                _dialoguesQuickDroppedV8 = value;
                OnPropertyChanged(nameof(DialoguesQuickDroppedV8));
            }
        }

        public string AgentDisplayNameV8
        {
            get => _agentDisplayNameV8;
            set
            {
                _agentDisplayNameV8 = value;
                OnPropertyChanged(nameof(AgentDisplayNameV8));
            }
        }

        /// <summary>
        /// FilterModelV8 is a plain auto-property with no change notification, so replacing it does
        /// not update bindings.
        /// </summary>
        public AdvancedStatisticRowFilterModel FilterModelV8 { get; set; }

        #endregion

        #endregion

        public override int GetHashCode()
        {
            // Hashes only Id so that hashing agrees with Equals. Two rows with the same Id but
            // different display values hash and compare as equal.
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The exact-type check means an instance of a derived class never equals this type,
            // even when the Id is the same.
            if (obj == null || obj.GetType() != typeof(AdvancedStatisticRowViewModel))
            {
                return false;
            }
            AdvancedStatisticRowViewModel item = (AdvancedStatisticRowViewModel)obj;

            // This class does not overload ==, so this is a reference comparison that
            // short-circuits comparing a row with itself.
            if (this == item)
            {
                return true;
            }

            return Id.Equals(item.Id);
        }
    }
}
