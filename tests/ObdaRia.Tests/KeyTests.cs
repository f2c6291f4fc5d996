/*
 * Tests that actions turn their Parameter into script lines, that they return false for a
 * parameter they refuse, and that a Profile holds keys numbered from zero. A website action gives
 * both a config script and a device script; the program action gives only a config script.
 */
using ObdaRia.Model;
using Xunit;

namespace ObdaRia.Tests
{
    public class KeyTests
    {
        [Fact]
        public void WebsiteActionTypesTheAddressIntoTheRunDialog()
        {
            var action = new AccessWebSiteAction("") { Parameter = "example.com" };

            Assert.True(action.ConstructConfigScript());
            Assert.Equal(new[] { "ACT 1 example.com", "WINDOWS r", "Delay 100", "STRING example.com", "ENTER" }, action.ConfigScript);
            Assert.True(action.ConstructDeviceScript());
            Assert.Equal(new[] { "WINDOWS r", "Delay 200", "STRING https://example.com", "Delay 200", "ENTER" }, action.DeviceScript);
        }

        [Fact]
        public void WebsiteActionRefusesAnAddressWithoutADot()
        {
            // "localhost" has no dot, so both script builders return false.
            var action = new AccessWebSiteAction("") { Parameter = "localhost" };

            Assert.False(action.ConstructConfigScript());
            Assert.False(action.ConstructDeviceScript());
        }

        [Fact]
        public void ProgramActionHasAConfigScriptOnly()
        {
            var action = new CloseAppAction("") { Parameter = @"C:\Tools\app.exe" };

            Assert.True(action.ConstructConfigScript());
            // The script opens with "ACT 2" and the path, and presses WINDOWS alone rather than
            // WINDOWS r before typing the path.
            Assert.Equal(new[] { @"ACT 2 C:\Tools\app.exe", "WINDOWS", "Delay 100", @"STRING C:\Tools\app.exe", "ENTER" }, action.ConfigScript);
            Assert.False(action.ConstructDeviceScript());
        }

        [Fact]
        public void ProgramActionRefusesAnEmptyPath()
        {
            Assert.False(new CloseAppAction("") { Parameter = "" }.ConstructConfigScript());
        }

        [Fact]
        public void ProfileHasKeysFromZeroToTheKeyCount()
        {
            // Profile id 2 with 8 keys: key ids run 0 to 7, and GetKey gives null rather than
            // throwing for 8 or -1.
            var profile = new Profile(null, 2, 8);

            Assert.Equal(0, profile.GetKey(0).KeyId);
            Assert.Equal(2, profile.GetKey(7).ProfileId);
            Assert.Null(profile.GetKey(8));
            Assert.Null(profile.GetKey(-1));
            int visited = 0;
            profile.EachKeyDo(key => visited++);
            Assert.Equal(8, visited);
        }
    }
}
