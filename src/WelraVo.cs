/*
 * Keeps typed app settings in Unity PlayerPrefs and tells listeners when they change. A Setting<T>
 * loads its starting value from an ISettingsDataStore and subscribes that store's Save to its
 * onChanged event, so each SetValue writes through to PlayerPrefs along with notifying callbacks.
 * SettingsManager holds settings of mixed types in one string-keyed dictionary, the extension
 * methods build a store and Setting under the same key and register it, and Stop detaches every
 * callback. SettingValues steps a Setting through a fixed list of allowed values, each mapped to a
 * string id.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Object = System.Object;

namespace Meldator
{
    public class SoundSettings
    {
        public const string MusicVolumeSettingsKey = "Meldator.MusicVolume";
        public const string SfxVolumeSettingsKey = "Meldator.SfxVolume";
        public const string VoiceVolumeSettingsKey = "Meldator.VoiceVolume";
        public const string PushToTalkSettingsKey = "Meldator.PushToTalk";
    }
}

namespace WelraVo
{
    public class Setting<T> : IStoppableSetting
    {
        private ISettingsDataStore<T> dataStore;
        /// <summary>
        /// When true, SetValue reads the store back after notifying, so value becomes whatever the
        /// store returns rather than what was passed in.
        /// </summary>
        private bool optionalReloadData;
        
        /// <summary>
        /// Current value of the setting.
        /// </summary>
        public T value { get; private set; }

        /// <summary>
        /// Reads the store given to the constructor; SetDataSource does not replace this field, so
        /// key keeps the first store's key.
        /// </summary>
        public string key { get { return dataStore.Key; } }

        /// <summary>
        /// Subscribe to this to listen for changes in this variable from any point in the app.
        /// </summary>
        public event Action<T> onChanged;

        public Setting(ISettingsDataStore<T> dataStore, T defaultValue, bool optionalReloadData = false)
        {
            this.dataStore = dataStore;
            this.optionalReloadData = optionalReloadData;
            SetDataSource(dataStore, defaultValue);
        }

        /// <summary>
        /// Be careful and only use this if you really have to!
        /// Set the settings value to maintain consistency with your settings data structures.
        /// </summary>
        /// <param name="value">The new value of the settings.</param>
        public void SetValue(T value)
        {
            // There is no equality check, so setting the same value again still notifies every
            // subscriber and saves again.
            this.value = value;
            // The store's Save was subscribed in SetDataSource during construction, before any
            // AddCallback, so it runs before later subscribers.
            onChanged?.Invoke(this.value);

            if (optionalReloadData)
            {
                // The reload happens after listeners ran, so they saw the value before the reload;
                // a bool store would, for example, turn a stored 2 into false here.
                this.value = dataStore.Load(this.value);
            }
        }

        /// <summary>
        /// Each call loads a value and adds another Save subscriber without removing earlier ones,
        /// so every store passed in keeps receiving saves; onChanged is not raised for the loaded
        /// value.
        /// </summary>
        public void SetDataSource(ISettingsDataStore<T> dataStore, T defaultValue)
        {
            value = dataStore.Load(defaultValue);
            onChanged += dataStore.Save;
        }

        /// <summary>
        /// Add callback function to be called on value changed.
        /// Callback is called right away :)
        /// </summary>
        /// <param name="callback">Callback function.</param>
        public void AddCallbackAndCallNow(Action<T> callback)
        {
            onChanged += callback;
            // Only this callback runs now; other subscribers and the store's Save are not invoked.
            callback(value);
        }

        /// <summary>
        /// Add callback function to be called on value changed.
        /// </summary>
        /// <param name="callback">Callback function.</param>
        public void AddCallback(Action<T> callback)
        {
            onChanged += callback;
        }

        public override string ToString()
        {
            return $"[Setting<{typeof(T)}> = {value}]";
        }

        public void Stop()
        {
            // Clearing the event also removes the store's Save, so later SetValue calls change
            // value in memory but no longer persist it.
            onChanged = null;
        }
    }

    /// <summary>
    /// Stores true as 1 and false as 0; the default is converted first so a missing key yields the
    /// default.
    /// </summary>
    public class BoolPlayerPrefsHandler : ISettingsDataStore<bool>
    {
        private string key;
        public string Key { get { return key; } }

        public BoolPlayerPrefsHandler(string key)
        {
            this.key = key;
        }

        public void Save(bool value)
        {
            PlayerPrefs.SetInt(key, Convert(value));
            // Each save flushes PlayerPrefs to disk right away instead of waiting for application
            // quit.
            PlayerPrefs.Save();
        }

        public bool Load(bool defaultValue)
        {
            return Parse(PlayerPrefs.GetInt(key, Convert(defaultValue)));
        }

        private int Convert(bool value)
        {
            if (value)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        private bool Parse(int value)
        {
            // Only 1 reads as true; any other stored int, such as 2 or -1, reads as false.
            return value == 1;
        }
    }

    public class IntPlayerPrefsHandler : ISettingsDataStore<int>
    {
        private string key;
        public string Key { get { return key; } }

        public IntPlayerPrefsHandler(string key)
        {
            this.key = key;
        }

        public void Save(int value)
        {
            PlayerPrefs.SetInt(key, value);
            PlayerPrefs.Save();
        }

        public int Load(int defaultValue)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }
    }

    public class FloatPlayerPrefsHandler : ISettingsDataStore<float>
    {
        private string key;
        public string Key { get { return key; } }

        public FloatPlayerPrefsHandler(string key)
        {
            this.key = key;
        }

        public void Save(float value)
        {
            PlayerPrefs.SetFloat(key, value);
            PlayerPrefs.Save();
        }

        public float Load(float defaultValue)
        {
            return PlayerPrefs.GetFloat(key, defaultValue);
        }
    }

    public class StringPlayerPrefsHandler : ISettingsDataStore<string>
    {
        private string key;
        public string Key { get { return key; } }

        public StringPlayerPrefsHandler(string key)
        {
            this.key = key;
        }

        public void Save(string value)
        {
            PlayerPrefs.SetString(key, value);
            PlayerPrefs.Save();
        }

        public string Load(string defaultValue)
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }
    }

    public class EnumPlayerPrefsHandler<T> : ISettingsDataStore<T> where T : Enum
    {
        private string key;
        private Array enumValues;
        public string Key { get { return key; } }

        public EnumPlayerPrefsHandler(string key)
        {
            this.key = key;
            // The member list is read once per handler and reused by every Parse call.
            enumValues = Enum.GetValues(typeof(T));
        }

        public void Save(T value)
        {
            PlayerPrefs.SetInt(key, Convert(value));
            PlayerPrefs.Save();
        }

        public T Load(T defaultValue)
        {
            return Parse(PlayerPrefs.GetInt(key, Convert(defaultValue)));
        }

        private int Convert(T value)
        {
            // Convert.ToInt32 goes through the enum's underlying value and throws
            // OverflowException when that value does not fit in an int.
            return System.Convert.ToInt32(value);
        }

        private T Parse(int value)
        {
            // Linear scan returning the first member whose int value matches.
            foreach (var enumValue in enumValues)
            {
                if (Convert((T)enumValue) == value)
                {
                    return (T)enumValue;
                }
            }
            // A stored int with no matching member, such as 7 for an enum holding 0, 1 and 2,
            // makes Load throw instead of falling back to the default.
            throw new Exception($"Cannot Parse {value} into {typeof(T)}");
        }
    }

    public class SettingsManager
    {
        /// <summary>
        /// Values are kept as Object so settings of different T share one dictionary; GetSetting
        /// casts them back.
        /// </summary>
        Dictionary<string, Object> settings = new Dictionary<string, Object>();

        public void RegisterSetting<T>(string key, Setting<T> setting)
        {
            // Dictionary.Add throws ArgumentException if the key is already registered.
            settings.Add(key, setting);
        }

        public Setting<T> GetSetting<T>(string key)
        {
            // Throws KeyNotFoundException for an unknown key and InvalidCastException if T differs
            // from the type it was registered with.
            return (Setting<T>)settings[key];
        }

        /// <summary>
        /// Called to deallocate resources.
        /// </summary>
        public virtual void Stop()
        {
            // RegisterSetting only accepts Setting<T>, which implements IStoppableSetting, so this
            // cast holds for every entry.
            foreach (var setting in settings.Values)
            {
                ((IStoppableSetting)setting).Stop();
            }

            settings.Clear();
        }
    }

    public static class SettingsManagerPlayerPrefsExtension
    {
        public static Setting<T> AddEnumSetting<T>(this SettingsManager settingsManager, string key,
            T defaultValue)
            where T : Enum
        {
            // The same key names both the PlayerPrefs entry and the manager entry, so adding a key
            // twice writes to one PlayerPrefs slot but throws on registration.
            var setting = new Setting<T>(new EnumPlayerPrefsHandler<T>(key), defaultValue);
            settingsManager.RegisterSetting(key, setting);
            return setting;
        }

        public static Setting<bool> AddBoolSetting(this SettingsManager settingsManager, string key,
            bool defaultValue)
        {
            var setting = new Setting<bool>(new BoolPlayerPrefsHandler(key), defaultValue);
            settingsManager.RegisterSetting(key, setting);
            return setting;
        }


        public static Setting<float> AddFloatSetting(this SettingsManager settingsManager, string key,
            float defaultValue)
        {
            var setting = new Setting<float>(new FloatPlayerPrefsHandler(key), defaultValue);
            settingsManager.RegisterSetting(key, setting);
            return setting;
        }

        public static Setting<string> AddStringSetting(this SettingsManager settingsManager, string key,
            string defaultValue)
        {
            var setting = new Setting<string>(new StringPlayerPrefsHandler(key), defaultValue);
            settingsManager.RegisterSetting(key, setting);
            return setting;
        }
    }

    public class SettingValues<T>
    {
        public Setting<T> setting;
        private T[] values;
        private Dictionary<T, string> valueToStringId;
        private int index;
        public bool setRawText;

        /// <summary>
        /// Throws IndexOutOfRangeException when the map was empty, since values then has no
        /// elements.
        /// </summary>
        public T Current => values[index];

        public SettingValues(Setting<T> setting, Dictionary<T, string> valueToStringId)
            : this(setting, valueToStringId, false)
        {
        }

        public SettingValues(Setting<T> setting, Dictionary<T, string> valueToStringId, bool setRawText)
        {
            // The cycle order is the dictionary's key order at construction; keys added later
            // through ReplaceStringId are not part of this array.
            values = valueToStringId.Keys.ToArray();
            this.valueToStringId = valueToStringId;
            this.setting = setting;
            this.setRawText = setRawText;
            SetIndexFromSettingValue(setting.value);
        }

        public void SetIndexFromSettingValue(T value)
        {
            index = Array.IndexOf(values, value);
            // A value not in the list shows index 0 as Current, but the setting itself keeps its
            // other value until Next or Previous is called.
            if (index == -1)
            {
                index = 0;
            }
        }

        public string GetLocalizedStringId(T value)
        {
            string stringId;
            if (valueToStringId.TryGetValue(value, out stringId))
            {
                return stringId;
            }

            Debug.LogError($"GetLocalizedStringId for {value} failed - it could not be found");
            // Callers get null after the error is logged, so they must handle a missing id.
            return null;
        }

        /// <summary>
        /// Set the value to the value that was listed after the current one.
        /// ...,x,CURRENT,y,... -> ..., x, CURRENT->y
        /// if the current value is the last value, wrap around.
        /// </summary>
        public void Next()
        {
            // With three values and index 2, (2 + 1 + 3) % 3 gives 0, wrapping to the first value.
            index = (index + 1 + values.Length) % values.Length;
            // SetValue saves through the store and runs every onChanged subscriber.
            setting.SetValue(values[index]);
        }

        /// <summary>
        /// Set the value to the value that was listed before the current one.
        /// ...,x,CURRENT,y,... -> ..., x <-CURRENT, y, ...
        /// if the current value is the first value in the list, wrap around.
        /// </summary>
        public void Previous()
        {
            // With three values and index 0, (0 - 1 + 3) % 3 gives 2; adding the length keeps the
            // dividend non-negative, because C# % keeps the sign of the dividend.
            index = (index - 1 + values.Length) % values.Length;
            setting.SetValue(values[index]);
        }

        /// <summary>
        /// set new value -> string mapping dynamically at runtime.
        /// </summary>
        public void ReplaceStringId(T key, string stringId)
        {
            // The indexer adds or overwrites the id; values stays as it is, so an added key gets
            // an id but is never reached by Next or Previous.
            valueToStringId[key] = stringId;
        }
    }

    public interface ISettingsDataStore<T>
    {
        string Key { get; }
        /// <summary>
        /// Returns defaultValue when nothing is stored under Key.
        /// </summary>
        T Load(T defaultValue);

        void Save(T newValue);
    }

    /// <summary>
    /// Lets SettingsManager stop settings without knowing their type argument.
    /// </summary>
    public interface IStoppableSetting
    {
        void Stop();
    }
}
