/*
 * Builds the byte packets the program sends to the device. A command packet is the ASCII text
 * "ebf", a placeholder '0', a one-character command code and optional text parameters. The
 * placeholder byte at index 3 is then overwritten with the count of bytes that follow it. The
 * other packet kind starts with "pcs", carries a JSON string and puts the string's length in two
 * bytes at indices 3 and 4.
 */
using System;
using System.Text;

namespace ObdaRia.Communication
{
    class Command2Device
    {
        /// <summary>
        /// Command codes: each is written at index 4 of a command packet, right after the length
        /// byte.
        /// </summary>
        internal static readonly char c2d_key_config = '0';
        internal static readonly char c2d_rgb_color = '1';
        internal static readonly char c2d_add_alias = '2';
        internal static readonly char c2d_del_alias = '3';
        internal static readonly char c2d_wifi_config = '4';
        internal static readonly char c2d_quere_version = '5';
        internal static readonly char c2d_add_script = '6';
        internal static readonly char c2d_del_script = '7';
        internal static readonly char c2d_quere_config = '8';
        internal static readonly char c2d_change_profile = '9';
        internal static readonly char c2d_set_hid_mode = 'a';
        internal static readonly char c2d_reset_hid_mode = 'b';
        internal static readonly char c2d_reboot = 'c';
        internal static readonly char c2d_reset = 'd';
        internal static readonly char c2d_quere_type = 'e';
        internal static readonly char c2d_quere_id = 'f';
        internal static readonly char c2d_authenticate = 'g';
        internal static readonly char c2d_set_bright_theme = 'h';
        internal static readonly char c2d_clear_paired_dongle = 'i';
        internal static readonly char c2d_rgb_mode = 'j';
        internal static readonly char c2d_restore_to_last_version = 'z';

        private const string magic_header_cmd = "ebf";
        private const string magic_header_pcs = "pcs";
        
        /// <summary>
        /// Turns the assembled string into ASCII bytes and replaces the placeholder at index 3 with
        /// the length of everything after it. For "ebf05" (command '5', no parameters) the length
        /// is 5 - 4 = 1, giving the bytes 'e', 'b', 'f', 1, '5'. The cast to byte keeps only the
        /// low 8 bits in the default unchecked context, so the field can describe at most 255
        /// bytes.
        /// </summary>
        private byte[] _construct(string input)
        {   
            byte[] bytes = Encoding.ASCII.GetBytes(input);
            byte content_len = (byte)(input.Length - 4);
            bytes[3] = content_len;
            return bytes;
        }

        public byte[] ConstructCmd(char cmd)
        {
            string input = magic_header_cmd + '0' + cmd;
            return _construct(input);
        }
        public byte[] ConstructCmd(char cmd, bool v)
        {
            // A flag parameter travels as the single character '1' or '0'.
            string input = magic_header_cmd + '0' + cmd + (v ? '1' : '0');
            return _construct(input);
        }
        public byte[] ConstructCmd(char cmd, string timestamp)
        {
            string input = magic_header_cmd + '0' + cmd + timestamp;
            return _construct(input);
        }

        /// <summary>
        /// Ids are written as decimal text joined by '.', so profile 2, key 5 gives "ebf0" + cmd +
        /// "2.5".
        /// </summary>
        public byte[] ConstructCmd(char cmd, int profile_id, int key_id)
        {
            string input = magic_header_cmd + '0' + cmd + profile_id + "." + key_id;
            return _construct(input);
        }
        
        public byte[] ConstructCmd(char cmd, int profile_id, int key_id, string param)
        {
            string input = magic_header_cmd + '0' + cmd + profile_id + "." + key_id + ":" + param;
            return _construct(input);
        }

        public byte[] ConstructCmd(char cmd, int profile_id, int key_id, byte[] bytes)
        {
            // Raw bytes cannot go through the string path. The ASCII prefix ending in ':' and the
            // bytes are copied into one array, and the length byte is set here to the prefix
            // characters after index 3 plus every raw byte.
            string input = magic_header_cmd + '0' + cmd + profile_id + "." + key_id + ":";
            byte[] bytearr1 = Encoding.ASCII.GetBytes(input);
            byte[] bytearr2 = new byte[bytearr1.Length + bytes.Length];
            System.Buffer.BlockCopy(bytearr1, 0, bytearr2, 0, bytearr1.Length);
            System.Buffer.BlockCopy(bytes, 0, bytearr2, bytearr1.Length, bytes.Length);
            byte content_len = (byte)(input.Length - 4 + bytes.Length);
            bytearr2[3] = content_len;
            return bytearr2;
        }

        public byte[] ConstructCmd(char cmd, string ssid, string pw)
        {
            string input = magic_header_cmd + '0' + cmd + ssid + "." + pw;
            return _construct(input);
        }

        public byte[] ConstructPcs(string jsonString)
        {
            //1致命bug，JSON转成数据内容以后可能会包含"\n",dongle收到第一个\n就会以为是消息结束了，开发板也会误以为jsonString是一行完整的信息
            //解决方案是发送内容字节数组，这里添加了包含消息长度的头信息，在Dongle端处以此方式接收消息。
            int length = jsonString.Length;
            // The JSON length is stored high byte first, so 300 characters give 1 and 44.
            byte[] len = new byte[2];
            len[0] = (byte)(length / 256);
            len[1] = (byte)(length % 256);
            // The "00" placeholder at indices 3 and 4 is overwritten by the length, so the JSON
            // starts whole at index 5.
            byte[] bytes = Encoding.ASCII.GetBytes(magic_header_pcs + "00" + jsonString);
            bytes[3] = len[0];
            bytes[4] = len[1];
            
            return bytes;
        }

    }
}
