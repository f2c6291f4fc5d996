/*
 * Tests that Settings gives defaults when no file exists, that Save writes every field so that
 * Load in a new instance reads it back, and that the refresh index maps to seconds. File tests run
 * inside a fresh WorkingDirectory, so no earlier settings file is present.
 */
using ObdaRia.ModelView;
using System;
using Xunit;

namespace ObdaRia.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void WithoutAFileTheDefaultsApply()
        {
            using var cwd = new WorkingDirectory();
            var settings = new Settings();

            // The folder is empty, so Load finds no file. Strings stay empty, the refresh index
            // and default profile are 1, switching is off, the time zone is the machine's local
            // one, and red is 255.
            settings.Load();

            Assert.Equal("", settings.Ssid);
            Assert.Equal("", settings.Language);
            Assert.Equal("", settings.PresetsGalleryPath);
            Assert.Equal(1, settings.PcinfoFreshFrequencyIndex);
            Assert.Equal(1, settings.DynamicProfileSwithingDefaultProfile);
            Assert.False(settings.EnableDynamicProfileSwitching);
            Assert.Equal(TimeZoneInfo.Local.Id, settings.TzId);
            Assert.Equal(255, settings.RgbColorR);
        }

        [Fact]
        public void SavedFieldsAreLoadedAgain()
        {
            using var cwd = new WorkingDirectory();
            var saved = new Settings();
            saved.Load();
            saved.Ssid = "home";
            saved.Pw = "secret";
            saved.Language = "ja";
            saved.PresetsGalleryPath = "/presets";
            // Each field gets a value other than its default, so a field that Save leaves out or
            // Load drops fails its assertion below.
            saved.PcinfoFreshFrequencyIndex = 3;
            saved.EnableDynamicProfileSwitching = true;
            saved.DynamicProfileSwithingDefaultProfile = 4;
            saved.AutoStart = true;
            saved.TzId = "UTC";
            saved.RgbMode = 2;
            saved.RgbColorR = 1;
            saved.RgbColorG = 2;
            saved.RgbColorB = 3;
            saved.RgbColorA = 4;
            saved.Save();

            // The new instance shares nothing with saved except the file written in the same
            // working directory.
            var loaded = new Settings();
            loaded.Load();

            Assert.Equal("home", loaded.Ssid);
            Assert.Equal("secret", loaded.Pw);
            Assert.Equal("ja", loaded.Language);
            Assert.Equal("/presets", loaded.PresetsGalleryPath);
            Assert.Equal(3, loaded.PcinfoFreshFrequencyIndex);
            Assert.True(loaded.EnableDynamicProfileSwitching);
            Assert.Equal(4, loaded.DynamicProfileSwithingDefaultProfile);
            Assert.True(loaded.AutoStart);
            Assert.Equal("UTC", loaded.TzId);
            Assert.Equal(2, loaded.RgbMode);
            // The channels hold the distinct values 1 to 4, so swapped channels would not compare
            // equal.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { loaded.RgbColorR, loaded.RgbColorG, loaded.RgbColorB, loaded.RgbColorA });
        }

        [Fact]
        public void RefreshIndexGivesSecondsAndOutOfRangeGivesOff()
        {
            // No WorkingDirectory or Load here: the conversion depends only on the index.
            var settings = new Settings();
            // Index 0 turns refreshing off, and indexes 1 to 4 give 3, 10, 30 and 60 seconds, so
            // the default index 1 means 3 seconds.
            int[] seconds = { 0, 3, 10, 30, 60 };
            for (int index = 0; index < seconds.Length; index++)
            {
                settings.PcinfoFreshFrequencyIndex = index;
                Assert.Equal(seconds[index], settings.GetPcinfoRefreshFreqInSec());
            }
            settings.PcinfoFreshFrequencyIndex = 5;
            // An index outside 0 to 4, on either side, gives 0, the same as off.
            Assert.Equal(0, settings.GetPcinfoRefreshFreqInSec());
            settings.PcinfoFreshFrequencyIndex = -1;
            Assert.Equal(0, settings.GetPcinfoRefreshFreqInSec());
        }
    }
}
