/*
 * Extension methods that copy setting values between a settings page's configuration and its
 * SettingInformation entries. Each value is converted with the TypeDescriptor converter of its
 * property type. LoadSettingsFromConfig fills the entries from the configuration. SaveSetting
 * writes one edited value back and commits it, and Save writes one value without committing.
 * Collections are stored as a single string with items separated by ';', split on load and joined
 * on save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.Configuration
{
    public static class ConfigurationModuleHelper
    {
        private static readonly Logger _log = new ("ConfigurationModuleHelper");

        /// <summary>
        /// Each entry is converted on its own. An exception is logged and the loop goes on with the
        /// next key, and that entry's value stays as it was.
        /// </summary>
        public static void LoadSettingsFromConfig(this ISettingPage setting)
        {
            foreach (var var in setting.SettingInformation)
            {
                string key = var.Key;
                TypeConverter typeConverter = TypeDescriptor.GetConverter(var.Value.PropertyType);
                // Null when the configuration holds no value for the key.
                string val = setting.Config.Value(key)?.Value;
                try
                {
                    if (setting.Config.ConfigurableItems.Contains(setting.Config.Value(key)))
                    {
                        var.Value.IsUserEnabled = setting.Config.Value(key)!.Enabled;
                        var.Value.IsUserVisible = setting.Config.Value(key)!.Visible;
                    }

                    // The list is built from the first generic argument, so the property type must
                    // be generic and creatable without arguments. Example: "1;2" for a List<int>
                    // gives [1, 2], and a null or empty string gives an empty list.
                    if (typeConverter is CollectionConverter)
                    {
                        Type sType = var.Value.PropertyType.GetGenericArguments()[0];
                        TypeConverter subtypeConverter = TypeDescriptor.GetConverter(sType);
                        IList list = (IList)Activator.CreateInstance(var.Value.PropertyType);
                        if (!string.IsNullOrEmpty(val))
                        {
                            val.Split(';')
                                .Select(x => subtypeConverter.ConvertFromString(x))
                                .ToList()
                                .ForEach(x => list.Add(x));
                        }

                        var.Value.Value = list;
                        continue;
                    }

                    // A missing bool reads as false.
                    if (var.Value.PropertyType == typeof(bool) && val == null)
                    {
                        val = "false";
                    }

                    var.Value.Value = typeConverter.ConvertFromString(val);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, nameof(LoadSettingsFromConfig));
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no view model or name. Example: a list holding 1 and 2 is
        /// stored as "1;2", which LoadSettingsFromConfig splits again. Any exception is logged, not
        /// thrown.
        /// </summary>
        public static void SaveSetting(this ISettingPage info, SettingItemViewModel viewmodel)
        {
            if (viewmodel == null || viewmodel.Name == null)
            {
                return;
            }

            try
            {
                object updatedValue = viewmodel.Value;
                if (!(updatedValue is string) && updatedValue is IList lstObject)
                {
                    var valueList = lstObject.Cast<object>().Select(item => item.ToString()).ToList();
                    updatedValue = string.Join(";", valueList);
                }

                info.Config.Value(viewmodel.Name).Value = updatedValue.ToString();
                ConfigExtension.Commit(info.Config);
            }
            catch (Exception ex)
            {
                _log.Error(ex, nameof(SaveSetting));
            }
        }

        /// <summary>
        /// With isSpecialValue, specialValue is stored instead of the entry's value. A key that is
        /// missing from the configuration is added as a new value. An existing value is overwritten
        /// only when the new value is not null.
        /// </summary>
        public static void Save(this ISettingPage info, string item, bool isSpecialValue = false, object specialValue = null)
        {
            object newValue = isSpecialValue ? specialValue : info.SettingInformation[item].Value;
            ConfigurableValue cv = info.Config.Value(item);
            if (cv == null)
            {
                info.Config.AddItem(new ConfigurableValue(item, null, false, null, true,true) { Value = newValue.ToString() });
                return;
            }

            if (newValue != null)
            {
                cv.Value = newValue.ToString();
            }
        }
    }
}
