/*
 * Tests that RspFromDevice.Parse reads one line from the device. It returns the reply kind as a
 * character, gives the reply content, profile id and key id through out parameters, and returns
 * '0' for lines it does not recognise.
 */
using ObdaRia.Comunication;
using Xunit;

namespace ObdaRia.Tests
{
    public class ReplyTests
    {
        private readonly RspFromDevice _rsp = new RspFromDevice();

        [Fact]
        public void RepliesDropTheLineEnd()
        {
            foreach (char kind in "vacefg")
            {
                // For each of these kinds, the kind is the first character and the content is
                // everything after "=", with the trailing "\r" cut off.
                Assert.Equal(kind, _rsp.Parse(kind + "=AB12\r", out string content, out _, out _));
                Assert.Equal("AB12", content);
            }
        }

        [Fact]
        public void ScriptReplyKeepsTheWholeRest()
        {
            // Unlike the kinds above, 'd' keeps the trailing "\r" in its content.
            Assert.Equal(RspFromDevice.rsp_has_script, _rsp.Parse("d=WINDOWS r\r", out string content, out _, out _));
            Assert.Equal("WINDOWS r\r", content);
        }

        [Fact]
        public void NoAliasReplyHasNoContent()
        {
            Assert.Equal(RspFromDevice.rsp_no_alias, _rsp.Parse("b=\r", out string content, out _, out _));
            Assert.Equal("", content);
        }

        [Fact]
        public void KeyDownLineGivesProfileAndKey()
        {
            // An "ebf.k.profile.key" line is a key-down notification, and it sets profileId and
            // keyId instead of content.
            char kind = _rsp.Parse("ebf.k.2.5", out _, out int profileId, out int keyId);

            Assert.Equal(RspFromDevice.cmd_key_down_notification, kind);
            Assert.Equal(2, profileId);
            Assert.Equal(5, keyId);
        }

        [Fact]
        public void OtherLinesAreIgnored()
        {
            Assert.Equal('0', _rsp.Parse("boot ok", out _, out _, out _));
            // An "ebf." line with a letter other than k is also ignored.
            Assert.Equal('0', _rsp.Parse("ebf.x.2.5", out _, out _, out _));
        }
    }
}
