// WelraVo's start: a game's part, its sound settings and one choice on a settings screen.
using System;
using System.Collections.Generic;
using Meldator;
using WelraVo;

// Each Add call registers a setting under its key, starting from the stored value or, on a fresh
// run, from the given default.
var settings = new SettingsManager();
var music = settings.AddFloatSetting(SoundSettings.MusicVolumeSettingsKey, 0.8f);
var sfx = settings.AddFloatSetting(SoundSettings.SfxVolumeSettingsKey, 1f);
var voice = settings.AddFloatSetting(SoundSettings.VoiceVolumeSettingsKey, 0.6f);
var pushToTalk = settings.AddBoolSetting(SoundSettings.PushToTalkSettingsKey, false);

// Prints the loaded value at once, then each change.
void Show<T>(Setting<T> setting) => setting.AddCallbackAndCallNow(value => Console.WriteLine($"{setting.key} = {value}"));
Show(music);
Show(sfx);
Show(voice);
Show(pushToTalk);

// Each SetValue saves and runs the Show callback, printing 0.5, 0.7, 0.9 and True.
music.SetValue(0.5f);
sfx.SetValue(0.7f);
voice.SetValue(0.9f);
pushToTalk.SetValue(true);

var quality = new SettingValues<Quality>(settings.AddEnumSetting("Example.Quality", Quality.Medium),
    new Dictionary<Quality, string>
    {
        { Quality.Low, "settings.quality.low" },
        { Quality.Medium, "settings.quality.medium" },
        { Quality.High, "settings.quality.high" }
    });
void ShowQuality() => Console.WriteLine($"Quality: {quality.Current} ({quality.GetLocalizedStringId(quality.Current)})");
ShowQuality();
// Quality goes from Medium to High, then wraps to Low, then steps back to High.
foreach (var step in new Action[] { quality.Next, quality.Next, quality.Previous })
{
    step();
    ShowQuality();
}

settings.Stop();
music = settings.AddFloatSetting(SoundSettings.MusicVolumeSettingsKey, 0.8f);
Console.WriteLine($"After Stop, {music.key} reads back {music.value}");

enum Quality { Low, Medium, High }
