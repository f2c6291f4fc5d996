using ObdaRia.Communication;
using ObdaRia.Comunication;
using ObdaRia.ModelView;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using static ObdaRia.Communication.Command2Device;

namespace ObdaRia.Model
{
    /// <summary>
    /// One key of one profile: its alias, script and action. They are kept in a config file per key,
    /// on the PC and on the keypad's volume, and sent to the keypad on Save.
    /// </summary>
    public class KeyCfg : ViewModel
    {
        private const string alias_line_prefix = "Alias=";
        private readonly Device _dev;
        private string _script = "";

        public int ProfileId { get; }
        public int KeyId { get; }
        public Alias Alias { get; } = new Alias("");
        public KeyAction? Action { get; set; }

        public string Script
        {
            get { return _script; }
            set
            {
                if (_script != value)
                {
                    _script = value;
                    OnPropertyChanged(nameof(Script));
                }
            }
        }

        public KeyCfg(Device dev, int profileId, int keyId)
        {
            _dev = dev;
            ProfileId = profileId;
            KeyId = keyId;
        }

        /// <summary>
        /// Made on each call, because the device id is known only once the keypad has answered.
        /// </summary>
        public KeyIcon Icon => new KeyIcon(ProfileId, KeyId, _dev.Id);

        /// <summary>
        /// &lt;exe dir&gt;\configs\&lt;device id&gt;\profile_&lt;P&gt;_key_&lt;K&gt;.txt; the folders are
        /// made on demand.
        /// </summary>
        public static string GetConfigFilePath(string devId, int profileId, int keyId)
        {
            string dir = PcInfo.GetExecutableDir() + @"\configs\" + devId;
            Directory.CreateDirectory(dir);
            return dir + @"\" + Path.ChangeExtension(new KeyIcon(profileId, keyId, devId).GetFileName(), ".txt");
        }

        /// <summary>
        /// Reads the PC's config file of this key, when there is one: the ACT line gives the action,
        /// the Alias line the alias and the other lines the script.
        /// </summary>
        public void ImportConfigFile()
        {
            string path = GetConfigFilePath(_dev.Id, ProfileId, KeyId);
            if (!File.Exists(path))
            {
                return;
            }
            KeyAction? action = null;
            string alias = "";
            var script = new List<string>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.StartsWith(alias_line_prefix))
                {
                    alias = line.Substring(alias_line_prefix.Length);
                }
                else if (line.StartsWith("ACT 1 "))
                {
                    action = new AccessWebSiteAction("") { Parameter = line.Substring(6) };
                }
                else if (line.StartsWith("ACT 2 "))
                {
                    action = new CloseAppAction("") { Parameter = line.Substring(6) };
                }
                else
                {
                    script.Add(line);
                }
            }
            Action = action;
            Alias.Name = alias;
            Script = string.Join("\n", script);
        }

        /// <summary>
        /// Makes this key the device's active key and asks for its alias and script; the replies come
        /// back through OnGotAlias and OnGotScript.
        /// </summary>
        public void Query()
        {
            _dev.ActiveProfileId = ProfileId;
            _dev.ActiveKeyId = KeyId;
            _dev.Write(new Command2Device().ConstructCmd(c2d_quere_config, ProfileId, KeyId));
        }

        public void OnGotAlias(string alias)
        {
            Alias.Name = alias;
        }

        public void OnGotScript(string script)
        {
            Script = script;
        }

        /// <summary>
        /// Writes the config file on the PC and on the keypad's volume, then sends the alias, the
        /// script and the icon to the keypad. Returns false, with nothing saved, when the action's
        /// parameter is not valid.
        /// </summary>
        public bool Save()
        {
            List<string> lines;
            if (Action != null)
            {
                if (!Action.ConstructConfigScript())
                {
                    return false;
                }
                lines = new List<string>(Action.ConfigScript);
                // Without a device script of its own the keypad runs the config lines, less the ACT
                // line, which only the config file reads.
                Script = string.Join("\n", Action.ConstructDeviceScript() ? Action.DeviceScript : Action.ConfigScript.Skip(1));
            }
            else
            {
                lines = Script.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                Script = string.Join("\n", lines);
            }
            lines.Add(alias_line_prefix + Alias.Name);

            string path = GetConfigFilePath(_dev.Id, ProfileId, KeyId);
            File.WriteAllLines(path, lines);
            string? volName = _dev.GetDevicePath();
            if (!string.IsNullOrEmpty(volName))
            {
                try
                {
                    File.Copy(path, volName + @"configs\" + Path.GetFileName(path), true);
                }
                catch (Exception e)
                {
                    DevicePort.WriteLog("copy config to device exception : " + e.ToString());
                }
            }

            var cmd = new Command2Device();
            // The alias goes as UTF-8 bytes: the string form would turn non-ASCII into '?'.
            _dev.Write(Alias.Name.Length > 0
                ? cmd.ConstructCmd(c2d_add_alias, ProfileId, KeyId, Encoding.UTF8.GetBytes(Alias.Name))
                : cmd.ConstructCmd(c2d_del_alias, ProfileId, KeyId));
            _dev.Write(Script.Length > 0
                ? cmd.ConstructCmd(c2d_add_script, ProfileId, KeyId, Script)
                : cmd.ConstructCmd(c2d_del_script, ProfileId, KeyId));
            Icon.CopyToDevice(_dev);
            return true;
        }

        /// <summary>
        /// The keypad reported a press of this key.
        /// </summary>
        public void OnDeviceKeyDown()
        {
            Action?.Run();
        }
    }
}
