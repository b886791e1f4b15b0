/*
 * Wraps a contact object from the adapter layer as a bindable GUI model. Each contact attribute is
 * cached in a private field and exposed through a property whose setter raises a change
 * notification. InitAsync first hooks the adapter's change event, then fetches the input property
 * set in one batch and passes each key/value pair through SetContactPropertyValueAsync, which
 * turns the raw object into the typed property. Later change events go through the same conversion
 * switch, so the initial load and live updates behave alike. UninitAsync detaches the handler and
 * cancels the background availability poll if InitAsync started one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Generic;
 using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Client.Generic.Helper;
using Solsaren.Jalvatra.Client.GUI.Interface;

namespace Solsaren.Jalvatra.Client.GUI.Models
{
    using Interface = Solsaren.Jalvatra.Client.Interface;

	/// <summary>
	/// Most backing fields are nullable or reference types, so "never received" stays distinct from
	/// a received value. The getters substitute a fallback, such as an empty collection, Unknown,
	/// default or -1, while the field itself stays null until the adapter supplies something.
	/// </summary>
	public class ContactBase : NotifyPropertyChangedBase, IContact, IInternal
	{
		/// <summary>
		/// Shared by all instances. It records errors from the change handler, from activity
		/// conversion and from the organisation lookup.
		/// </summary>
		private static readonly Logger _log = new Logger( "ContactBase" );

        /// <summary>
        /// Every property fetch goes to this adapter contact. It is also what InnerObject returns,
        /// and InitAsync and UninitAsync cast it back to attach and detach the change handler.
        /// </summary>
        private readonly Interface.IContact _adapterContact;
        /// <summary>
        /// Only the ActivityId case of SetContactPropertyValueAsync takes this lock. Overlapping
        /// change events therefore run their activity conversions one after another.
        /// </summary>
        private readonly AsyncLock _activityIdLock = new AsyncLock();

        private SipUri _sipUri;
        private string _displayName;
        private string _title;
        private Email _email;
        private string _firstName;
        private string _lastName;
        private Stream _photo;
        private IEnumerable<IEndpoint> _endPointList;
        /// <summary>
        /// Stays null until an Availability value is applied, and the Status getter reports Unknown
        /// until then.
        /// </summary>
        private Status? _status;
        private string _activity;
        private Activity? _activityId;
        private DateTime? _idleStartTime;
        private string _capabilityString;
        private string[] _capabilities;
        private string _contactType;
        private string _description;
        private IEnumerable<string> _instantMessageAddresses;
        private IEnumerable<string> _emailAddresses;
        private string _company;
        private string _department;
        private string _location;
        private string _office;
        private string _homePageUrl;
        private ContactCalendarState? _currentCalendarState;
        private ContactCalendarState? _nextCalendarState;
        private DateTime? _nextCalendarStateStartTime;
        private string _defaultNote;
        private string _defaultNoteType;
        private string _outOfficeNote;
        private string _personalNote;
        private string _meetingSubject;
        private string _meetingLocation;
        private string _timeZone;
        /// <summary>
        /// Null means no bias has been received. The getter then reports -1, the same sentinel that
        /// a null adapter value is mapped to.
        /// </summary>
        private int? _timeZoneBias;
        /// <summary>
        /// CalculateNames derives these two names by splitting DisplayName. They are never
        /// requested from the adapter.
        /// </summary>
        private string _calculatedFirstName;
        private string _calculatedLastName;

        /// <summary>
        /// The property types requested in the single batch call of InitializeProperties.
        /// DisplayName is not in the list because the constructor seeds it. Availability is
        /// included so that Status is set during the batch, and InitializeProperties can also pick
        /// its raw value out of the result.
        /// </summary>
        private readonly List<ContactPropertyType> _inputProperties;
        /// <summary>
        /// SetAvailability creates this source for its polling task. UninitAsync cancels it and
        /// clears it.
        /// </summary>
        private CancellationTokenSource _propertyCancellationTokenSource;

        /// <summary>
        /// Only SipUri and DisplayName are copied here, and they are written straight to the
        /// fields, so no PropertyChanged fires during construction. Every other property keeps its
        /// fallback until InitAsync has run.
        /// </summary>
        public ContactBase( Interface.IContact adapter )
        {
            _adapterContact = adapter;

            _sipUri = adapter.SipUri;
            _displayName = adapter.DisplayName;

            _inputProperties = new List<ContactPropertyType>
                               {
                                   ContactPropertyType.Title,
                                   ContactPropertyType.Email,
                                   ContactPropertyType.FirstName,
                                   ContactPropertyType.LastName,
                                   ContactPropertyType.Photo,
                                   ContactPropertyType.Endpoints,
                                   ContactPropertyType.Activity,
                                   ContactPropertyType.ActivityId,
                                   ContactPropertyType.IdleStartTime,
                                   ContactPropertyType.Capability,
                                   ContactPropertyType.Capabilities,
                                   ContactPropertyType.ContactType,
                                   ContactPropertyType.Description,
                                   ContactPropertyType.ImAddress,
                                   ContactPropertyType.EmailAddress,
                                   ContactPropertyType.Company,
                                   ContactPropertyType.Department,
                                   ContactPropertyType.Location,
                                   ContactPropertyType.Office,
                                   ContactPropertyType.HomePage,
                                   ContactPropertyType.CurrentCalendarState,
                                   ContactPropertyType.NextCalendarState,
                                   ContactPropertyType.NextCalendarStateStartTime,
                                   ContactPropertyType.DefaultNote,
                                   ContactPropertyType.DefaultNoteType,
                                   ContactPropertyType.OutOfOfficeNote,
                                   ContactPropertyType.PersonalNote,
                                   ContactPropertyType.MeetingSubject,
                                   ContactPropertyType.MeetingLocation,
                                   ContactPropertyType.TimeZone,
                                   ContactPropertyType.TimeZoneBias,
                                   ContactPropertyType.Availability
                               };
        }

        #region IContact implementatation

        /// <summary>
        /// Exposes the wrapped adapter contact as a plain object. Code in this class casts it back
        /// to the adapter interface when it needs the adapter's members.
        /// </summary>
        public object InnerObject => _adapterContact;

        public SipUri SipUri
        {
            get => _sipUri;
            set
            {
                _sipUri = value;
                NotifyPropertyChanged( nameof(SipUri) );
            }
        }

        public string DisplayName
        {
            // When no display name is set, the getter falls back to the SIP URI's friendly form.
            // CalculateNames reads this getter, so it splits that fallback text in the same case.
            get => _displayName ?? SipUri.FriendlyUri;
            set
            {
                _displayName = value;
                NotifyPropertyChanged( nameof(DisplayName) );
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                NotifyPropertyChanged( nameof(Title) );
            }
        }

        public Email Email
        {
            get => _email;
            set
            {
                _email = value;
                NotifyPropertyChanged( nameof(Email) );
            }
        }

        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                NotifyPropertyChanged( nameof(FirstName) );
            }
        }

        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                NotifyPropertyChanged( nameof(LastName) );
            }
        }

        public Stream Photo
        {
            get => _photo;
            set
            {
                _photo = value;
                NotifyPropertyChanged( nameof(Photo) );
            }
        }

        public IEnumerable<IEndpoint> EndPointList
        {
            // When unset, each read returns a new empty list, so callers can enumerate without a
            // null check. Two reads in that state give different instances.
            get => _endPointList ?? new List<IEndpoint>();
            set
            {
                _endPointList = value;
                NotifyPropertyChanged( nameof(EndPointList) );
            }
        }

        public Status Status
        {
            get => _status ?? Status.Unknown;
            set
            {
                _status = value;
                NotifyPropertyChanged( nameof(Status) );
            }
        }

        public string Activity
        {
            get => _activity;
            set
            {
                _activity = value;
                NotifyPropertyChanged( nameof(Activity) );
            }
        }

        public Activity ActivityId
        {
            // Until an ActivityId is received, the getter returns the zero value of the Activity
            // enum.
            get => _activityId ?? default(Activity);
            set
            {
                _activityId = value;
                NotifyPropertyChanged( nameof(ActivityId) );
            }
        }

        public DateTime IdleStartTime
        {
            get => _idleStartTime ?? default(DateTime);
            set
            {
                _idleStartTime = value;
                NotifyPropertyChanged( nameof(IdleStartTime) );
            }
        }

        public string CapabilityString
        {
            get => _capabilityString;
            set
            {
                _capabilityString = value;
                NotifyPropertyChanged( nameof(CapabilityString) );
            }
        }

        public string[] Capabilities
        {
            // When unset, the getter returns a new zero-length array on each read, never null.
            get => _capabilities ?? new string[0];
            set
            {
                _capabilities = value;
                NotifyPropertyChanged( nameof(Capabilities) );
            }
        }

        public string ContactType
        {
            get => _contactType;
            set
            {
                _contactType = value;
                NotifyPropertyChanged( nameof(ContactType) );
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                NotifyPropertyChanged( nameof(Description) );
            }
        }

        public IEnumerable<string> InstantMessageAddresses
        {
            // Like EmailAddresses below, this falls back to an empty array, so a value that was
            // absent or of the wrong type reads as no addresses.
            get => _instantMessageAddresses ?? new string[0];
            set
            {
                _instantMessageAddresses = value;
                NotifyPropertyChanged( nameof(InstantMessageAddresses) );
            }
        }
        public IEnumerable<string> EmailAddresses
        {
            get => _emailAddresses ?? new string[0];
            set
            {
                _emailAddresses = value;
                NotifyPropertyChanged( nameof( EmailAddresses) );
            }
        }

        public string Company
        {
            get => _company;
            set
            {
                _company = value;
                NotifyPropertyChanged( nameof(Company) );
            }
        }

        public string Department
        {
            get => _department;
            set
            {
                _department = value;
                NotifyPropertyChanged( nameof(Department) );
            }
        }

        public string Location
        {
            get => _location;
            set
            {
                _location = value;
                NotifyPropertyChanged( nameof(Location) );
            }
        }

        public string Office
        {
            get => _office;
            set
            {
                _office = value;
                NotifyPropertyChanged( nameof(Office) );
            }
        }

        public string HomePageUrl
        {
            get => _homePageUrl;
            set
            {
                _homePageUrl = value;
                NotifyPropertyChanged( nameof(HomePageUrl) );
            }
        }

        public ContactCalendarState CurrentCalendarState
        {
            // Reads as Unknown both before any value arrives and when the adapter sends null,
            // because SetContactPropertyValueAsync maps null to Unknown as well.
            get => _currentCalendarState ?? ContactCalendarState.Unknown;
            set
            {
                _currentCalendarState = value;
                NotifyPropertyChanged( nameof(CurrentCalendarState) );
            }
        }

        public ContactCalendarState NextCalendarState
        {
            get => _nextCalendarState ?? ContactCalendarState.Unknown;
            set
            {
                _nextCalendarState = value;
                NotifyPropertyChanged( nameof(NextCalendarState) );
            }
        }

        public DateTime NextCalendarStateStartTime
        {
            get => _nextCalendarStateStartTime ?? default(DateTime);
            set
            {
                _nextCalendarStateStartTime = value;
                NotifyPropertyChanged( nameof(NextCalendarStateStartTime) );
            }
        }

        public string DefaultNote
        {
            get => _defaultNote;
            set
            {
                _defaultNote = value;
                NotifyPropertyChanged( nameof(DefaultNote) );
            }
        }

        public string DefaultNoteType
        {
            get => _defaultNoteType;
            set
            {
                _defaultNoteType = value;
                NotifyPropertyChanged( nameof(DefaultNoteType) );
            }
        }

        public string OutOfficeNote
        {
            get => _outOfficeNote;
            set
            {
                _outOfficeNote = value;
                NotifyPropertyChanged( nameof(OutOfficeNote) );
            }
        }

        public string PersonalNote
        {
            get => _personalNote;
            set
            {
                _personalNote = value;
                NotifyPropertyChanged( nameof(PersonalNote) );
            }
        }

        public string MeetingSubject
        {
            get => _meetingSubject;
            set
            {
                _meetingSubject = value;
                NotifyPropertyChanged( nameof(MeetingSubject) );
            }
        }

        public string MeetingLocation
        {
            get => _meetingLocation;
            set
            {
                _meetingLocation = value;
                NotifyPropertyChanged( nameof(MeetingLocation) );
            }
        }

        public string TimeZone
        {
            get => _timeZone;
            set
            {
                _timeZone = value;
                NotifyPropertyChanged( nameof(TimeZone) );
            }
        }

        public int TimeZoneBias
        {
            // -1 marks a bias that is missing or null, so a real bias of -1 cannot be told apart
            // from "none".
            get => _timeZoneBias ?? -1;
            set
            {
                _timeZoneBias = value;
                NotifyPropertyChanged( nameof(TimeZoneBias) );
            }
        }

        public string CalculatedFirstName
        {
            get => _calculatedFirstName;
            set
            {
                _calculatedFirstName = value;
                NotifyPropertyChanged( nameof(CalculatedFirstName) );
            }
        }

        public string CalculatedLastName
        {
            get => _calculatedLastName;
            set
            {
                _calculatedLastName = value;
                NotifyPropertyChanged( nameof(CalculatedLastName) );
            }
        }

        /// <summary>
        /// The Select is deferred, so each enumeration wraps the adapter's groups in new GroupBase
        /// objects. The same group therefore yields a different wrapper on each pass.
        /// </summary>
        public IEnumerable<IGroup> CustomGroups => _adapterContact.CustomGroups.Select( x => new GroupBase( x ) );

        #endregion

        #region Public functions

        /// <summary>
        /// The handler is attached before the batch fetch starts, so changes that the adapter
        /// raises while the fetch is running are handled too. The returned task completes when the
        /// batch has been applied; with setAvailability it also waits for SetAvailability to
        /// return.
        /// </summary>
        public virtual Task InitAsync( bool setAvailability = false )
        {
            ((Interface.IContact) InnerObject).ContactInformationChanged += AdapterContactOnContactInformationChanged;
            return InitializeProperties( setAvailability );
        }

        /// <summary>
        /// Detaches the same handler that InitAsync attached, so events no longer reach this model.
        /// </summary>
        public virtual Task UninitAsync()
        {
            ((Interface.IContact) InnerObject).ContactInformationChanged -= AdapterContactOnContactInformationChanged;

            if( _propertyCancellationTokenSource != null )
            {
                // The poll loop in SetAvailability checks this source for cancellation. The field
                // is cleared after cancelling so that a later SetAvailability call creates a fresh
                // source.
                _propertyCancellationTokenSource.Cancel();
                _propertyCancellationTokenSource = null;
            }

            // No asynchronous work is done, so the method returns an already completed task.
            return Task.FromResult( 0 );;
        }

        /// <summary>
        /// Fetches every input property in one adapter call and applies the pairs in the order they
        /// come back. CalculateNames runs after the loop because the batch holds no DisplayName, so
        /// without this call the derived names of the constructor-seeded display name would never
        /// be set.
        /// </summary>
        public async Task InitializeProperties(bool setAvailability)
        {
            var properties = await _adapterContact.GetContactPropertyAsync( _inputProperties ).ConfigureAwait( false );

            foreach( var property in properties )
            {
                await SetContactPropertyValueAsync( property.Key, property.Value ).ConfigureAwait( false );
            }

            CalculateNames();

            if( setAvailability )
            {
                // Picks the raw Availability value out of the batch that was already fetched. That
                // value is handed to SetAvailability, which starts polling only when it is 0.
                var av = properties.FirstOrDefault( p => p.Key == ContactPropertyType.Availability );
                await SetAvailability( (int) av.Value ).ConfigureAwait( false );
            }
        }
        /// <summary>
        /// Starts a background task and returns at once, without waiting for it. While availability
        /// is 0 and no cancellation is requested, the task asks the adapter for Availability again.
        /// On a positive answer it applies the value, which sets Status, and re-reads Activity. For
        /// example, an initial 0 followed by poll answers 0 and then 5 gives two adapter calls,
        /// then Status is set from 5 and the loop ends. A non-zero starting value skips the loop
        /// entirely.
        /// </summary>
        private Task SetAvailability( int availability )
        {
            var tcs = new TaskCompletionSource<int>();
            _propertyCancellationTokenSource = new CancellationTokenSource();

            var task = Task.Run( async () =>
                {
                    var cts = _propertyCancellationTokenSource;
                    // The loop has no delay, so it asks the adapter again as soon as each call
                    // returns. A negative answer also ends the loop, because it is non-zero, but
                    // it is never applied.
                    while( availability == 0 && !cts.IsCancellationRequested )
                    {
                        var propertyValue = await ((Interface.IContact) InnerObject).GetContactPropertyAsync( ContactPropertyType.Availability ).ConfigureAwait( false );
                        availability = (int) propertyValue;
                        if( availability > 0 )
                        {
                            // Applying Availability goes through the same switch as the batch, so
                            // Status is set by StatusConverter.
                            await SetContactPropertyValueAsync( ContactPropertyType.Availability, availability ).ConfigureAwait( false );

                            // The activity text is fetched and applied right after the new
                            // availability, so it is refreshed together with the status.
                            propertyValue = await ((Interface.IContact) InnerObject).GetContactPropertyAsync( ContactPropertyType.Activity );
                            await SetContactPropertyValueAsync( ContactPropertyType.Activity, propertyValue ).ConfigureAwait( false );
                        }
                    }

                    tcs.SetResult( availability );
                }, _propertyCancellationTokenSource.Token );

            return Task.FromResult( 0 );
        }

        public virtual Task SubscribeDefaultPropertySetAsync()
        {
            return null;
        }

        public virtual Task SubscribeFullPropertySet()
        {
            return null;
        }

        public virtual Task UnSubscribeDefaultPropertySetAsync()
        {
            return null;
        }

        public virtual Task UnSubscribeFullPropertySetAsync()
        {
            return null;
        }

        #endregion

        #region Private functions

        /// <summary>
        /// An async void event handler, so nothing outside can observe its exceptions; both try
        /// blocks log them instead. A notification with no list of changed properties, or one that
        /// includes Unknown, is ignored. Otherwise only the listed properties are fetched, from the
        /// sender rather than from the field.
        /// </summary>
        protected async void AdapterContactOnContactInformationChanged(object sender, ContactPropertiesChangedEvengArgs args)
        {
            try
            {
              if( args.ChangedContactProperties == null || args.ChangedContactProperties.Contains(ContactPropertyType.Unknown))
                    return;

                // The properties are fetched from the contact that raised the event, which is the
                // adapter contact InitAsync subscribed to.
                var changedProperties = await (sender as Interface.IContact)?.GetContactPropertyAsync(args.ChangedContactProperties);

                foreach (var changedProperty in changedProperties)
                {
                    // Each property is converted inside its own try block, so one failing
                    // conversion is logged and the remaining properties are still applied.
                    try
                    {
                        await SetContactPropertyValueAsync(changedProperty.Key, changedProperty.Value).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Exception on information changed - changing value.", ex);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception on information changed - getting value.", e);
            }
        }

        /// <summary>
        /// Uses the value only while the current Status is Idle or IdleBusy; in any other status it
        /// yields default(DateTime). The result therefore depends on whether Availability was
        /// applied earlier. A null value or a value that is not a DateTime fails the unboxing cast,
        /// and the catch turns that into default(DateTime).
        /// </summary>
        protected DateTime GetIdleStartTime(object newValue)
        {
            try
            {
                return (Status == Status.Idle || Status == Status.IdleBusy) ? (DateTime)newValue : default(DateTime);
            }
            catch
            {
                return default(DateTime);
            }
        }

        /// <summary>
        /// The one conversion point for both the batch load and live changes. Each case turns the
        /// untyped adapter value into the property's type and assigns it through the setter, so a
        /// notification fires. A property type with no case here is silently ignored. Most text
        /// cases pass null through as null.
        /// </summary>
        protected async Task SetContactPropertyValueAsync( ContactPropertyType type, object newvalue )
        {
            switch( type )
            {
                // A new display name also changes the derived first and last names, so
                // CalculateNames runs straight after the assignment.
                case ContactPropertyType.DisplayName:
                    DisplayName = newvalue?.ToString();
                    CalculateNames();
                    break;
                case ContactPropertyType.Title:
                    Title = newvalue?.ToString();
                    break;
                case ContactPropertyType.Email:
                    // A non-null value is turned to text and wrapped in Email, and null clears the
                    // property.
                    Email = newvalue == null ? null : new Email( newvalue.ToString() );
                    break;
                case ContactPropertyType.FirstName:
                    FirstName = newvalue?.ToString();
                    break;
                case ContactPropertyType.LastName:
                    LastName = newvalue?.ToString();
                    break;
                case ContactPropertyType.Photo:
                    Photo = newvalue as Stream;
                    break;
                case ContactPropertyType.Endpoints:
                    // A value that is not an adapter endpoint sequence becomes null, and the
                    // EndPointList getter then reports an empty list. Otherwise each endpoint is
                    // wrapped in an EndpointBase, and ToList makes the wrappers once instead of on
                    // every read.
                    var epList = (newvalue as IEnumerable<Interface.IEndpoint>)?.ToList();
                    EndPointList = epList?.Select( x => new EndpointBase( x ) ).ToList();
                    break;
                case ContactPropertyType.Availability:
                    // The value must be a boxed int for this unboxing cast, and StatusConverter
                    // maps it to a Status.
                    Status = StatusConverter.GetStatus( (int) newvalue );
                    break;
                case ContactPropertyType.Activity:
                    Activity = newvalue?.ToString();
                    break;
                case ContactPropertyType.ActivityId:
                    // The lock is held across the conversion, so two activity updates cannot run
                    // at the same time.
                    using( await _activityIdLock.LockAsync() )
                    {
                        try
                        {
                            // If the converter throws, the error is logged and ActivityId keeps
                            // its previous value.
                            ActivityId = ActivityConverter.GetActivity( newvalue?.ToString() );
                        }
                        catch( Exception ex )
                        {
                            _log.Error( "Exception in Getting Activity", ex );
                        }
                    }
                    break;
                case ContactPropertyType.IdleStartTime:
                    // Goes through GetIdleStartTime, so a start time is kept only while the status
                    // is an idle one.
                    IdleStartTime = GetIdleStartTime( newvalue );
                    break;
                case ContactPropertyType.Capability:
                    CapabilityString = newvalue?.ToString();
                    break;
                case ContactPropertyType.Capabilities:
                    // Anything that is not a string array becomes null, and the Capabilities
                    // getter then reports an empty array.
                    Capabilities = newvalue as string[];
                    break;
                case ContactPropertyType.ContactType:
                    ContactType = newvalue?.ToString();
                    break;
                case ContactPropertyType.Description:
                    Description = newvalue?.ToString();
                    break;
                case ContactPropertyType.ImAddress:
                    // Only a List<object> is accepted; any other type clears the addresses. The
                    // Select is deferred, so ToString runs on each element whenever the sequence
                    // is enumerated, not here. The EmailAddresses case below works the same way.
                    InstantMessageAddresses = (newvalue as List<object>)?.Select( e => e.ToString() );
                    break;
                case ContactPropertyType.EmailAddress:
                    EmailAddresses = (newvalue as List<object>)?.Select( e => e.ToString() );
                    break;
                case ContactPropertyType.Company:
                    Company = newvalue?.ToString();
                    break;
                case ContactPropertyType.Department:
                    Department = newvalue?.ToString();
                    break;
                case ContactPropertyType.Location:
                    Location = newvalue?.ToString();
                    break;
                case ContactPropertyType.Office:
                    Office = newvalue?.ToString();
                    break;
                case ContactPropertyType.HomePage:
                    HomePageUrl = newvalue?.ToString();
                    break;
                case ContactPropertyType.CurrentCalendarState:
                    // A null value maps to Unknown before the cast. Any other value has to unbox
                    // to ContactCalendarState.
                    CurrentCalendarState = (ContactCalendarState)( newvalue ?? ContactCalendarState.Unknown ) ;
                    break;
                case ContactPropertyType.NextCalendarState:
                    NextCalendarState = (ContactCalendarState)(newvalue ?? ContactCalendarState.Unknown); ;
                    break;
                case ContactPropertyType.NextCalendarStateStartTime:
                    // Null maps to default(DateTime), the same value the getter reports when
                    // nothing was received.
                    NextCalendarStateStartTime = (DateTime)( newvalue ?? default(DateTime) );
                    break;
                case ContactPropertyType.DefaultNote:
                    DefaultNote = newvalue?.ToString();
                    break;
                case ContactPropertyType.DefaultNoteType:
                    DefaultNoteType = newvalue?.ToString();
                    break;
                case ContactPropertyType.OutOfOfficeNote:
                    OutOfficeNote = newvalue?.ToString();
                    break;
                case ContactPropertyType.PersonalNote:
                    PersonalNote = newvalue?.ToString();
                    break;
                case ContactPropertyType.MeetingSubject:
                    MeetingSubject = newvalue?.ToString();
                    break;
                case ContactPropertyType.MeetingLocation:
                    MeetingLocation = newvalue?.ToString();
                    break;
                case ContactPropertyType.TimeZone:
                    TimeZone = newvalue?.ToString();
                    break;
                case ContactPropertyType.TimeZoneBias:
                    // Null maps to the -1 sentinel so that it matches the getter's fallback.
                    TimeZoneBias = (int)(newvalue ?? -1);
                    break;
            }
        }

        /// <summary>
        /// Splits DisplayName on single spaces. The last piece becomes the last name and the pieces
        /// before it are rejoined with spaces as the first name. "First Middle Last" gives "Last"
        /// and "First Middle". A single word "Last" gives "Last" and an empty first name, because
        /// Join takes zero elements. A double space in "A  B" splits into A, an empty piece and B,
        /// giving "B" and "A ".
        /// </summary>
        private void CalculateNames()
        {
            var names = DisplayName.Split(' ');
			
	        // Reverse().FirstOrDefault() picks the last piece. The ?? fallback gives string.Empty
	        // when there are no pieces at all.
	        CalculatedLastName = names.Reverse().FirstOrDefault() ?? string.Empty;

	        try
	        {
		        // Joins every piece except the last one. If the join throws, the catch sets the
		        // first name to an empty string.
		        CalculatedFirstName = string.Join( " ", names, 0, names.Length - 1 );
            }
	        catch
	        {
		        CalculatedFirstName = string.Empty;
	        }
        }

        /// <summary>
        /// Asks the adapter for three organisation collections and converts each one into GUI
        /// contacts. It returns null when InnerObject is not an adapter contact, and also when any
        /// step throws, after logging the error.
        /// </summary>
        public virtual async Task<Tuple<IEnumerable<IContact>, IEnumerable<IContact>, IEnumerable<IContact>>> GetOrganizationInformationAsync()
        {
            try
            {
                if( !(InnerObject is Interface.IContact adapterContact) )
                    return null;

                var tuple = await adapterContact.GetOrganizationInformationAsync().ConfigureAwait( false );

                return new Tuple<IEnumerable<IContact>, IEnumerable<IContact>, IEnumerable<IContact>>(
                    ConvertOrganisationItem(tuple.Item1),
                    ConvertOrganisationItem(tuple.Item2),
                    ConvertOrganisationItem(tuple.Item3) );
            }
            catch( Exception ex )
            {
                _log.Error( "Exception in Getting Organisation", ex );
                return null;
            }
        }

		/// <summary>
		/// The Select is deferred, so every enumeration creates new ContactBase wrappers. These
		/// wrappers are not initialised: only SipUri and DisplayName are set until InitAsync is
		/// called on them. The method is virtual, so a derived class can return its own contact
		/// type.
		/// </summary>
		protected virtual IEnumerable<IContact> ConvertOrganisationItem( Interface.IContactCollection collection ) => collection.Select(item => new ContactBase(item));

        #endregion
    }
}
