/*
 * View model for one contact in the numpad results, sorting the contact's endpoints into bindable
 * lists by endpoint type. The constructor builds the lists once. InitAsync then subscribes to the
 * contact's PropertyChanged, so the lists are rebuilt whenever EndPointList changes. It also
 * subscribes to this object's own PropertyChanged, so deselecting the item hides its endpoint
 * list. UninitAsync removes both handlers and should follow InitAsync; otherwise the contact keeps
 * a reference to this view model.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.GUI.Components;
using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Client.Generic;

namespace Solsaren.Jalvatra.Snapper.Model
{
    public class NumpadResultViewModel : ScrollViewItemBase
    {
        #region Variables

        private IEnumerable<IEndpoint> _skypeForBusiness;
        private IEnumerable<IEndpoint> _mobile;
        private IEnumerable<IEndpoint> _work;
        private IEnumerable<IEndpoint> _home;
        private IEnumerable<IEndpoint> _other;
        private bool _isSelected;
        private bool _showEndpoints;

        #endregion
        
        #region Ctor
        
        /// <summary>
        /// Lists are filled immediately, so they are usable even before InitAsync runs.
        /// ShowEndpoints starts hidden.
        /// </summary>
        public NumpadResultViewModel(IContact contact)
        {
            Contact = contact;
            _showEndpoints = false;
            CreateList(Contact.EndPointList);
        }
        
        #endregion

        #region Methods

        public override async Task InitAsync()
        {
            // Both handlers are attached before the base initialisation runs.
            Contact.PropertyChanged += OnContactPropertyChanged;
            this.PropertyChanged += OnPropertyChanged;
            await base.InitAsync();
        }
        
        public override async Task UninitAsync()
        {
            Contact.PropertyChanged -= OnContactPropertyChanged;
            this.PropertyChanged -= OnPropertyChanged;
            await base.UninitAsync();
        }
        
        private void CreateList(IEnumerable<IEndpoint> endpoints)
        {
            // ToList materialises the contact's sequence once, so the five filters below do not
            // each enumerate it again.
            var list = endpoints.ToList();
            SkypeForBusiness = list.Where(e => e.Type.Equals(EndPointType.SkypeForBusiness)).ToList();
            Mobile = list.Where(e => e.Type.Equals(EndPointType.Mobile)).ToList();
            Work = list.Where(e => e.Type.Equals(EndPointType.Work)).ToList();
            Home = list.Where(e => e.Type.Equals(EndPointType.Home)).ToList();
            // Pager and Preferred endpoints share the Other list. An endpoint whose type is none
            // of the six types checked here appears in no list.
            Other = list.Where(e => e.Type.Equals(EndPointType.Pager) || e.Type.Equals(EndPointType.Preferred)).ToList();
        }
        
        private void OnContactPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Other contact property changes are ignored, and only a new EndPointList rebuilds the
            // lists.
            if (!e.PropertyName.Equals(nameof(Contact.EndPointList)))
            {
                return;
            }

            CreateList(Contact.EndPointList);
        }
        
        private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals(nameof(IsSelected)))
            {
                return;
            }

            // When the item loses selection while its endpoints are expanded, they are collapsed,
            // so an unselected row never stays expanded.
            if (!IsSelected && ShowEndpoints)
            {
                ShowEndpoints = false;
            }
        }
        #endregion

        #region Properties

        public IContact Contact { get; }
        
        /// <summary>
        /// Each list setter replaces the whole list and raises a change notification for it.
        /// </summary>
        public IEnumerable<IEndpoint> SkypeForBusiness
        {
            get => _skypeForBusiness;
            set
            {
                _skypeForBusiness = value;
                NotifyPropertyChanged(nameof(SkypeForBusiness));
            }
        }

        public IEnumerable<IEndpoint> Mobile
        {
            get => _mobile;
            set
            {
                _mobile = value;
                NotifyPropertyChanged(nameof(Mobile));
            }
        }

        public IEnumerable<IEndpoint> Work
        {
            get => _work;
            set
            {
                _work = value;
                NotifyPropertyChanged(nameof(Work));
            }
        }

        public IEnumerable<IEndpoint> Home
        {
            get => _home;
            set
            {
                _home = value;
                NotifyPropertyChanged(nameof(Home));
            }
        }

        public IEnumerable<IEndpoint> Other
        {
            get => _other;
            set
            {
                _other = value;
                NotifyPropertyChanged(nameof(Other));
            }
        }

        public bool ShowEndpoints
        {
            get => _showEndpoints;
            set
            {
                _showEndpoints = value;
                NotifyPropertyChanged(nameof(ShowEndpoints));
            }
        }
        
        /// <summary>
        /// Changing this property also drives OnPropertyChanged, which may reset ShowEndpoints.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                NotifyPropertyChanged(nameof(IsSelected));
            }
        }

        #endregion
    }
}
