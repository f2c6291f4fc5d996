/*
 * Classifies one line read from the device. A line with '=' at index 1 is a reply: its type is the
 * first character and its content follows the '='. Other lines that contain "ebf" may be key-down
 * notifications carrying a profile id and a key id. Everything else yields '0'.
 */
using System;
using System.Linq;

namespace ObdaRia.Comunication
{
    class RspFromDevice
    {
        public const char rsp_version = 'v';
        public const char rsp_has_alias = 'a';
        public const char rsp_no_alias = 'b';
        public const char rsp_key_config = 'c';
        public const char rsp_has_script = 'd';
        public const char rsp_device_type = 'e';
        public const char rsp_device_id = 'f';
        public const char rsp_authenticate_device = 'g';
        public const String cmd_pre_header = "ebf";
        public const char cmd_key_down_notification = 'k';
        public char Parse(string rsp, out string content, out int profile_id, out int key_id)
        {
            char ret = '0';
            content = "";
            profile_id = 0;
            key_id = 0;

            // A line shorter than two characters throws IndexOutOfRangeException here, which
            // ReadTask catches and logs.
            char cmd = rsp[0]; // 1 char is cmd
            // len counts the characters after "X=". Most replies keep all but the last of them,
            // while scripts keep all: "e=abcd" gives len 4 and content "abc", and "d=abcd" gives
            // "abcd". A bare "e=" makes len 0, and Substring then throws.
            int len = rsp.Length - 2;

            if(rsp[1] != '=')
            {
                //如果包含'ebf'的话就当做按键消息处理
                if(rsp.Contains(cmd_pre_header))
                {
                    // Key-down lines are dot-separated with "k" at index 1 and the profile and key
                    // ids at 2 and 3, e.g. "ebf.k.2.5" gives profile 2, key 5; a shorter line or
                    // ids that are not numbers give '0'.
                    string[] rsp_items = rsp.Split('.');
                    if (rsp_items.Length > 3 && rsp_items[1].Equals("k")
                        && int.TryParse(rsp_items[2], out profile_id) && int.TryParse(rsp_items[3], out key_id))
                    {
                        System.Diagnostics.Trace.WriteLine("KEY DOWN " + profile_id + "." + key_id);
                        return cmd_key_down_notification;
                    }
                }
            }
            else
            {
                // Any character before '=' is returned as the type, even one with no case below,
                // and then content stays empty.
                ret = cmd;
                switch (cmd)
                {
                    case rsp_has_alias:
                        content = rsp.Substring(2, len - 1);
                        break;
                    case rsp_no_alias:
                        break;
                    case rsp_key_config:
                        content = rsp.Substring(2, len - 1);
                        break;
                    case rsp_has_script:
                        content = rsp.Substring(2, len);
                        break;
                    case rsp_version:
                        content = rsp.Substring(2, len - 1);
                        break;
                    case rsp_device_type:
                        content = rsp.Substring(2, len - 1);
                        break;
                    case rsp_device_id:
                        content = rsp.Substring(2, len - 1);
                        break;
                    case rsp_authenticate_device:
                        content = rsp.Substring(2, len - 1);
                        break;
                }

            }

            return ret;
        }
    }
}
