/*
 * Pairs a list of statistic rows with a CollectionViewSourceModel built over that list, passing on
 * an optional filter predicate. It also exposes one row, RowViewModel, whose setter raises change
 * notification.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using log4net;
using Solsaren.Jalvatra.Snapper.Model;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class AdvancedStatisticRowQueueViewModel : ObservableRecipient
    {
        #region Fields
        private AdvancedStatisticRowViewModel _advancedStatisticRowViewModel;
        #endregion

        #region Properties
        public List<AdvancedStatisticRowViewModel> PersonalRowCollection { get; set; }

        public AdvancedStatisticRowViewModel RowViewModel
        {
            get => _advancedStatisticRowViewModel;
            set
            {
                _advancedStatisticRowViewModel = value;
                OnPropertyChanged(nameof(RowViewModel));
            }
        }

        public CollectionViewSourceModel PersonalRowCollectionViewSource { get; }
        #endregion

        public AdvancedStatisticRowQueueViewModel(System.Predicate<object> filter = null)
        {
            // The view source receives the list object created here. Assigning a new list to
            // PersonalRowCollection later does not hand that list to the view source.
            PersonalRowCollection = new List<AdvancedStatisticRowViewModel>();
            PersonalRowCollectionViewSource = new CollectionViewSourceModel(PersonalRowCollection, null, filter);
        }
    }
}
