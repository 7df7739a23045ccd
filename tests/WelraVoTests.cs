/*
 * Checks WelraVo's settings through its public calls against the in-memory PlayerPrefs.
 * PlayerPrefs values last the whole run, so a fresh SettingsManager, Setting or store built on a
 * key reads back what an earlier step saved there. SettingTests cover callbacks, saving, Stop and
 * reloading, and StoreTests cover the PlayerPrefs handler for each value type.
 * SettingsManagerTests cover the key registry, and SettingValuesTests cover stepping through
 * labelled choices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WelraVo;
using Xunit;

// PlayerPrefs is one for the whole run, like Unity's main thread: tests run one at a time,
// each on keys of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelraVo.Tests
{
    /// <summary>
    /// The values are spaced out so a stored number differs from a member's position: High saves as
    /// 9, and 2 matches no member.
    /// </summary>
    public enum Quality { Low = 1, Medium = 5, High = 9 }

    public class SettingTests
    {
        [Fact]
        public void SetValue_CallsCallbacksAndSaves()
        {
            var setting = new SettingsManager().AddFloatSetting("setting.saves", 0.5f);
            Assert.Equal(0.5f, setting.value);
            var now = new List<float>();
            var later = new List<float>();
            // AddCallbackAndCallNow fires at once with the loaded 0.5, while AddCallback fires
            // only on later changes.
            setting.AddCallbackAndCallNow(now.Add);
            setting.AddCallback(later.Add);

            setting.SetValue(0.8f);

            Assert.Equal(new[] { 0.5f, 0.8f }, now);
            Assert.Equal(new[] { 0.8f }, later);
            // A second manager reads 0.8 rather than the 0.5 default, showing SetValue wrote
            // through to PlayerPrefs.
            Assert.Equal(0.8f, new SettingsManager().AddFloatSetting("setting.saves", 0.5f).value);
        }

        [Fact]
        public void Stop_EndsCallbacksAndSaving()
        {
            var setting = new Setting<int>(new IntPlayerPrefsHandler("setting.stop"), 3);
            var seen = new List<int>();
            setting.AddCallback(seen.Add);

            // After Stop, SetValue neither calls the callback nor saves, so a new setting on the
            // key still gets the default 3.
            setting.Stop();
            setting.SetValue(7);

            Assert.Empty(seen);
            Assert.Equal(3, new Setting<int>(new IntPlayerPrefsHandler("setting.stop"), 3).value);
        }

        /// <summary>
        /// Saves twice the given value, so what is read back differs from what was set; until the
        /// first Save, Load returns the default.
        /// </summary>
        private class DoublingStore : ISettingsDataStore<int>
        {
            private int saved;
            public string Key { get { return "setting.doubling"; } }
            public int Load(int defaultValue) { return saved == 0 ? defaultValue : saved; }
            public void Save(int newValue) { saved = newValue * 2; }
        }

        /// <summary>
        /// Callbacks get the set 5 either way; with reload on, the value becomes the 10 the store
        /// gives back, and with it off it stays 5.
        /// </summary>
        [Theory]
        [InlineData(false, 5)]
        [InlineData(true, 10)]
        public void OptionalReloadData_TakesWhatTheStoreLoadsBack(bool reload, int expected)
        {
            var setting = new Setting<int>(new DoublingStore(), 1, reload);
            var seen = new List<int>();
            setting.AddCallback(seen.Add);

            setting.SetValue(5);

            Assert.Equal(new[] { 5 }, seen);
            Assert.Equal(expected, setting.value);
        }
    }

    public class StoreTests
    {
        /// <summary>
        /// The first check needs a key with nothing stored yet, so each call must use a key no
        /// other step in the run has written.
        /// </summary>
        private static T RoundTrip<T>(ISettingsDataStore<T> store, T value, T defaultValue)
        {
            Assert.Equal(defaultValue, store.Load(defaultValue));
            store.Save(value);
            return store.Load(defaultValue);
        }

        [Fact]
        public void Stores_KeepEachKindUnderItsKey()
        {
            Assert.True(RoundTrip(new BoolPlayerPrefsHandler("store.bool"), true, false));
            // Bools are kept as ints: true as 1 and, after Save(false), false as 0.
            Assert.Equal(1, PlayerPrefs.GetInt("store.bool", -1));
            new BoolPlayerPrefsHandler("store.bool").Save(false);
            Assert.Equal(0, PlayerPrefs.GetInt("store.bool", -1));
            Assert.Equal(42, RoundTrip(new IntPlayerPrefsHandler("store.int"), 42, 0));
            Assert.Equal(0.25f, RoundTrip(new FloatPlayerPrefsHandler("store.float"), 0.25f, 1f));
            Assert.Equal("en", RoundTrip(new StringPlayerPrefsHandler("store.string"), "en", "de"));
            Assert.Equal(Quality.High, RoundTrip(new EnumPlayerPrefsHandler<Quality>("store.enum"), Quality.High, Quality.Low));
            // The enum is stored as its underlying value 9, not its position 2.
            Assert.Equal(9, PlayerPrefs.GetInt("store.enum", -1));
        }

        [Fact]
        public void Load_ReadsOnlyOneAsTrueAndThrowsOnAnUnknownEnumInt()
        {
            PlayerPrefs.SetInt("store.bool.two", 2);
            // A stored 2 reads as false even when the default is true.
            Assert.False(new BoolPlayerPrefsHandler("store.bool.two").Load(true));

            PlayerPrefs.SetInt("store.enum.unknown", 2);
            // 2 is no Quality value, so Load throws; Assert.Throws needs exactly Exception here,
            // not a subclass.
            Assert.Throws<Exception>(() => new EnumPlayerPrefsHandler<Quality>("store.enum.unknown").Load(Quality.Low));
        }
    }

    public class SettingsManagerTests
    {
        [Fact]
        public void Helpers_RegisterUnderTheirKeys()
        {
            var manager = new SettingsManager();

            // Assert.Same shows each Add helper returns the very instance the manager then hands
            // out for that key.
            Assert.Same(manager.AddEnumSetting("manager.enum", Quality.Medium), manager.GetSetting<Quality>("manager.enum"));
            Assert.Same(manager.AddBoolSetting("manager.bool", true), manager.GetSetting<bool>("manager.bool"));
            Assert.Same(manager.AddFloatSetting("manager.float", 1f), manager.GetSetting<float>("manager.float"));
            Assert.Same(manager.AddStringSetting("manager.string", "en"), manager.GetSetting<string>("manager.string"));
            Assert.Equal("manager.enum", manager.GetSetting<Quality>("manager.enum").key);
        }

        [Fact]
        public void Registry_ThrowsOnDuplicateUnknownKeyAndWrongType()
        {
            var manager = new SettingsManager();
            manager.AddBoolSetting("manager.twice", false);

            // Reusing a registered key throws ArgumentException, an unknown key throws
            // KeyNotFoundException, and asking for the wrong value type throws
            // InvalidCastException.
            Assert.Throws<ArgumentException>(() => manager.AddBoolSetting("manager.twice", true));
            Assert.Throws<KeyNotFoundException>(() => manager.GetSetting<bool>("manager.unknown"));
            Assert.Throws<InvalidCastException>(() => manager.GetSetting<float>("manager.twice"));
        }

        [Fact]
        public void Stop_StopsEverySettingAndFreesTheKeys()
        {
            var manager = new SettingsManager();
            var setting = manager.AddStringSetting("manager.stop", "en");
            var seen = new List<string>();
            setting.AddCallback(seen.Add);

            // The manager's Stop stops the setting, so "fr" is neither reported nor saved, and it
            // frees the key for a new add that loads "en".
            manager.Stop();
            setting.SetValue("fr");

            Assert.Empty(seen);
            Assert.Equal("en", manager.AddStringSetting("manager.stop", "en").value);
        }
    }

    public class SettingValuesTests
    {
        private static Dictionary<Quality, string> Labels()
        {
            return new Dictionary<Quality, string>
            {
                { Quality.Low, "quality.low" }, { Quality.Medium, "quality.medium" }, { Quality.High, "quality.high" }
            };
        }

        [Fact]
        public void NextAndPrevious_WrapAndSaveThroughTheSetting()
        {
            var setting = new SettingsManager().AddEnumSetting("values.cycle", Quality.High);
            var values = new SettingValues<Quality>(setting, Labels());

            // Next from High, the last choice, wraps to Low, and the change is saved, since a
            // fresh manager reads Low.
            values.Next();
            Assert.Equal(Quality.Low, values.Current);
            Assert.Equal(Quality.Low, new SettingsManager().AddEnumSetting("values.cycle", Quality.High).value);
            values.Previous();
            Assert.Equal(Quality.High, setting.value);
            values.Previous();
            Assert.Equal(Quality.Medium, setting.value);
            Assert.Equal("quality.medium", values.GetLocalizedStringId(values.Current));
        }

        [Fact]
        public void AValueNotAmongTheChoices_StartsAtTheFirst()
        {
            var setting = new Setting<int>(new IntPlayerPrefsHandler("values.unlisted"), 7);
            var values = new SettingValues<int>(setting, new Dictionary<int, string> { { 1, "one" }, { 2, "two" } });

            // The stored 7 is no choice, so Current starts at the first choice, 1, while the
            // setting keeps 7 until Next moves it to 2.
            Assert.Equal(1, values.Current);
            Assert.Equal(7, setting.value);
            values.Next();
            Assert.Equal(2, setting.value);
        }

        [Fact]
        public void Labels_MissingGivesNullAndReplaceStringIdChangesOne()
        {
            var labels = Labels();
            labels.Remove(Quality.High);
            var values = new SettingValues<Quality>(new Setting<Quality>(new EnumPlayerPrefsHandler<Quality>("values.labels"), Quality.Low), labels);

            // A choice without a label gives null rather than throwing.
            Assert.Null(values.GetLocalizedStringId(Quality.High));
            values.ReplaceStringId(Quality.Low, "quality.lowest");
            Assert.Equal("quality.lowest", values.GetLocalizedStringId(Quality.Low));
        }
    }
}
