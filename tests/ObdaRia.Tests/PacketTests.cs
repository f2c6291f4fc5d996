/*
 * Tests the byte layout that Command2Device builds for the device. An "ebf" packet carries one
 * length byte and then an ASCII body: the command character, followed by a flag, text, a
 * profile.key address, a colon with the key text, or a name.password pair. ConstructPcs frames a
 * JSON status under "pcs" with a two-byte length.
 */
using ObdaRia.Communication;
using System.Linq;
using System.Text;
using Xunit;

namespace ObdaRia.Tests
{
    public class PacketTests
    {
        private readonly Command2Device _cmd = new Command2Device();

        /// <summary>
        /// "ebf", then the count of the bytes after index 3, then those bytes.
        /// </summary>
        private static void AssertPacket(byte[] expectedBody, byte[] packet)
        {
            Assert.Equal("ebf", Encoding.ASCII.GetString(packet, 0, 3));
            // The length is a single byte, so these checks only cover bodies shorter than 256
            // bytes.
            Assert.Equal(expectedBody.Length, packet[3]);
            Assert.Equal(expectedBody, packet.Skip(4).ToArray());
        }

        private static void AssertPacket(string expectedBody, byte[] packet)
        {
            AssertPacket(Encoding.ASCII.GetBytes(expectedBody), packet);
        }

        [Fact]
        public void CommandWithoutParameterIsHeaderLengthAndCommand()
        {
            // With no parameter, the body is the command character "5" alone.
            AssertPacket("5", _cmd.ConstructCmd(Command2Device.c2d_quere_version));
        }

        [Fact]
        public void FlagIsSentAsOneOrZero()
        {
            // true gives "1" and false gives "0".
            AssertPacket("h1", _cmd.ConstructCmd(Command2Device.c2d_set_bright_theme, true));
            AssertPacket("h0", _cmd.ConstructCmd(Command2Device.c2d_set_bright_theme, false));
        }

        [Fact]
        public void TextParameterFollowsTheCommand()
        {
            AssertPacket("g1700000000", _cmd.ConstructCmd(Command2Device.c2d_authenticate, "1700000000"));
        }

        [Fact]
        public void KeyIsAddressedAsProfileDotKey()
        {
            // Profile 1, key 12 becomes "1.12" after the command character '8'.
            AssertPacket("81.12", _cmd.ConstructCmd(Command2Device.c2d_quere_config, 1, 12));
        }

        [Fact]
        public void KeyTextFollowsAColon()
        {
            // The script's newline goes into the body as is.
            AssertPacket("62.5:WINDOWS r\nENTER", _cmd.ConstructCmd(Command2Device.c2d_add_script, 2, 5, "WINDOWS r\nENTER"));
        }

        [Fact]
        public void KeyBytesAreSentUnchangedAndCountedAsBytes()
        {
            byte[] alias = Encoding.UTF8.GetBytes("浏览器");
            byte[] packet = _cmd.ConstructCmd(Command2Device.c2d_add_alias, 1, 0, alias);
            // The three characters take 3 UTF-8 bytes each, so the body is the 5 bytes of "21.0:"
            // plus 9, and the length byte must read 14 rather than the character count, 8.
            AssertPacket(Encoding.ASCII.GetBytes("21.0:").Concat(alias).ToArray(), packet);
        }

        [Fact]
        public void WifiNameAndPasswordAreJoinedByADot()
        {
            AssertPacket("4home.secret", _cmd.ConstructCmd(Command2Device.c2d_wifi_config, "home", "secret"));
        }

        [Fact]
        public void StatusFrameHasTwoByteLengthAndTheWholeJson()
        {
            // The 19 characters before the padding, the 279 x's and the closing two make exactly
            // 300, more than one length byte can hold.
            string json = "{\"cmd\":1230,\"pad\":\"" + new string('x', 279) + "\"}";
            Assert.Equal(300, json.Length);

            byte[] frame = _cmd.ConstructPcs(json);

            Assert.Equal("pcs", Encoding.ASCII.GetString(frame, 0, 3));
            // 300 = 1 × 256 + 44, so the length is sent high byte first.
            Assert.Equal(1, frame[3]);
            Assert.Equal(44, frame[4]);
            Assert.Equal(json, Encoding.ASCII.GetString(frame, 5, frame.Length - 5));
        }
    }
}
