/*
 * Tests that DynamicProfileConfigs keeps one keyword per profile for each device id, reads saved
 * keywords back in a new instance, and picks a profile by finding its keyword inside a window
 * caption. Each test runs in a fresh WorkingDirectory because the configs file lives in the
 * working directory.
 */
using ObdaRia.utilities;
using Xunit;

namespace ObdaRia.Tests
{
    public class DynamicProfileConfigsTests
    {
        [Fact]
        public void SavedKeywordsAreReadByANewInstance()
        {
            using var cwd = new WorkingDirectory();
            var configs = new DynamicProfileConfigs("AB12");
            configs.Update(1, "Profile 1", "Notepad");
            configs.Update(3, "Profile 3", "Chrome");
            configs.Save();

            var loaded = new DynamicProfileConfigs("AB12");

            Assert.Equal("Notepad", loaded.GetAppNameByProfileId(1));
            Assert.Equal("Chrome", loaded.GetAppNameByProfileId(3));
            Assert.Null(loaded.GetAppNameByProfileId(2));
            // An instance for another id, "CD34", finds nothing that "AB12" saved, so keywords are
            // stored per id.
            Assert.Null(new DynamicProfileConfigs("CD34").GetAppNameByProfileId(1));
        }

        [Fact]
        public void CaptionSelectsTheProfileWhoseKeywordItContains()
        {
            using var cwd = new WorkingDirectory();
            // No Save here: lookups work on the instance's state before anything is written.
            var configs = new DynamicProfileConfigs("AB12");
            configs.Update(1, "Profile 1", "Notepad");
            configs.Update(3, "Profile 3", "Chrome");
            // The second Update for profile 3 replaces "Chrome" with "Paint", which is why the
            // Chrome caption below matches no profile.
            configs.Update(3, "Profile 3", "Paint");

            Assert.Equal(1, configs.GetProfileIdByCaption("Untitled - Notepad"));
            Assert.Equal(3, configs.GetProfileIdByCaption("image.png - Paint"));
            Assert.Null(configs.GetProfileIdByCaption("Google Chrome"));
        }

        [Fact]
        public void EmptyKeywordMatchesNoCaption()
        {
            using var cwd = new WorkingDirectory();
            var configs = new DynamicProfileConfigs("AB12");
            configs.Update(1, "Profile 1", "Notepad");
            // Setting the keyword to "" clears it: Notepad captions no longer match, and the app
            // name reads as null rather than "".
            configs.Update(1, "Profile 1", "");

            Assert.Null(configs.GetProfileIdByCaption("Untitled - Notepad"));
            Assert.Null(configs.GetAppNameByProfileId(1));
        }
    }
}
