/*
 * Represents one setting value of a fixed type, together with visibility and enabled flags and two
 * resource strings. Each read or write of Value, IntValue and both resource strings goes through a
 * replaceable delegate; the defaults use the backing fields. Owners such as
 * ScreenRecordingSettingsViewModel swap SetValueDelegate to add side effects, then call SetValue
 * to store the value. SetValue raises "Value", which owners listen to in order to save.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class SettingItemViewModel : ObservableRecipient
    {
        private object _value;
        private string _resourceStringValue;
        private string _resourceStringValueV8;
        private bool _isUserVisible;
        private bool _isUserEnabled;

        public SettingItemViewModel(Type settingType, bool isRestartNecessary = false, bool isVisible = true)
        {
            PropertyType = settingType;
            IsRestartNecessary = isRestartNecessary;
            // Every new item starts visible and enabled, both in code and for the user. isVisible,
            // which the contact-centre settings pass as false for each of their fields, hides none:
            // their page shows them, and hides by name the ones a client does not use.
            IsVisible = true;
            IsEnabled = true;
            IsUserVisible = true;
            IsUserEnabled = true;

            GetValueDelegate = () => GetValue();
            // The default setter silently ignores a value of the wrong type instead of throwing.
            SetValueDelegate = value =>
            {
                if (!IsValueValid(value))
                {
                    return;
                }

                SetValue(value);
            };

            GetResourceStringValueDelegate = () => GetResourceStringValue();
            SetResourceStringValueDelegate = value => SetResourceStringValue(value);

            GetResourceStringValueDelegateV8 = () => GetResourceStringValueV8();
            SetResourceStringValueDelegateV8 = value => SetResourceStringV8(value);

            // Value types and types with a parameterless constructor get a fresh default: bool
            // gives false, and ObservableCollection<string> gives an empty collection; string has
            // none, so it stays null.
            var constructor = settingType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (constructor != null || settingType.IsValueType)
            {
                _value = Activator.CreateInstance(settingType);
            }
        }

        public string Name { get; set; }

        public bool IsRestartNecessary { get; }

        /// <summary>
        /// Code-side flag; its setter raises IsUserVisible because the UI binds to the combined
        /// property.
        /// </summary>
        [Bindable(false)]
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsUserVisible");
            }
        }

        public bool IsUserVisible
        {
            // True only when both flags are set; IsVisible false hides the item whatever the user
            // flag holds.
            get => IsVisible && _isUserVisible;
            set
            {
                _isUserVisible = value;
                OnPropertyChanged("IsUserVisible");
            }
        }

        private bool _isVisible;

        private bool _isEnabled;

        [Bindable(false)]
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsUserEnabled");
            }
        }

        public bool IsUserEnabled
        {
            // True only when both IsEnabled and the user flag are set.
            get => IsEnabled && _isUserEnabled;
            set
            {
                _isUserEnabled = value;
                OnPropertyChanged("IsUserEnabled");
            }
        }

        public object Value
        {
            // Both directions use the delegates, so a replaced SetValueDelegate changes what every
            // Value assignment does.
            get => GetValueDelegate.Invoke();
            set => SetValueDelegate.Invoke(value);
        }

        public int IntValue
        {
            // Works only when the stored value is a boxed int; null or another type throws. The
            // setter boxes an int, which the default validation rejects unless PropertyType is
            // int.
            get => (int)GetValueDelegate.Invoke();
            set => SetValueDelegate.Invoke(value);
        }

        public string ResourceStringValue
        {
            get => GetResourceStringValueDelegate.Invoke();
            set => SetResourceStringValueDelegate.Invoke(value);
        }

        public string ResourceStringValueV8
        {
            get => GetResourceStringValueDelegateV8.Invoke();
            set => SetResourceStringValueDelegateV8.Invoke(value);
        }

        public Type PropertyType { get; private set; }

        public Func<object> GetValueDelegate { get; set; }

        public Action<object> SetValueDelegate { get; set; }

        public Func<string> GetResourceStringValueDelegate { get; set; }

        public Action<string> SetResourceStringValueDelegate { get; set; }

        public Func<string> GetResourceStringValueDelegateV8 { get; set; }

        public Action<string> SetResourceStringValueDelegateV8 { get; set; }

        public object GetValue()
        {
            return _value;
        }

        public string GetResourceStringValue()
        {
            return _resourceStringValue;
        }

        public string GetResourceStringValueV8()
        {
            return _resourceStringValueV8;
        }

        /// <summary>
        /// No validation and no equality check, so even storing the same value raises "Value" and
        /// triggers the owner's save.
        /// </summary>
        public void SetValue(object value)
        {
            _value = value;
            OnPropertyChanged("Value");
            OnPropertyChanged("IntValue");
        }

        public void SetResourceStringValue(string value)
        {
            _resourceStringValue = value;
            OnPropertyChanged("ResourceStringValue");
        }

        public void SetResourceStringV8(string value)
        {
            _resourceStringValueV8 = value;
            OnPropertyChanged("ResourceStringValueV8");
        }

        /// <summary>
        /// Null is allowed for reference types and nullable types. Otherwise the runtime type must
        /// match exactly (the underlying type for a nullable type), so a subtype or an int passed
        /// for a long is rejected.
        /// </summary>
        public bool IsValueValid(object value)
        {
            if (value == null)
            {
                if (PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null)
                {
                    return false;
                }
            }
            else if (value.GetType() != (Nullable.GetUnderlyingType(PropertyType) ?? PropertyType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses exact type equality, so asking an ObservableCollection&lt;string&gt; item for
        /// IEnumerable&lt;string&gt; returns null; the read goes through Value, so a custom getter
        /// applies.
        /// </summary>
        public T GetConvertedValue<T>()
        {
            if (typeof(T) != PropertyType)
            {
                return default;
            }

            return (T)Value;
        }
    }
}
