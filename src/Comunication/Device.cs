/*
 * Represents one key device reached over a COM port: it builds commands with Command2Device, sends
 * them through its DevicePort, and keeps the device's identity, profiles and authentication state
 * as properties that raise change notifications. Authentication has a fixed order: Id must be set,
 * QuereAuthenticateDevice computes the expected HMAC token and sends the timestamp, then
 * Authenticate checks the device's reply, looks for the device's removable volume and posts
 * onAuthenticated to the UI thread, which copies default icons. Profiles are created once in the
 * constructor and looked up by 1-based id. File work on the device goes through the volume root
 * held in DriveName.
 */
using ObdaRia.Model;
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using ObdaRia.Communication;
using System.Security.Cryptography;
using static ObdaRia.Communication.Command2Device;
using ObdaRia.Properties;

namespace ObdaRia.Comunication
{
    public class Device : ViewModel
    {
        public bool _connected;
        /// <summary>
        /// Set only in Authenticate, so CheckNotFakeOne can tell a wrong reply apart from no reply
        /// at all.
        /// </summary>
        private bool GotAuthResponseFromDevice = false;
        public int _version;
        public string _id;
        public string _type;
        public string _name;
        public string _driveName;
        public bool _authenticateResult = false;

        /// <summary>
        /// The HMAC-SHA256 result of the latest QuereAuthenticateDevice call, 32 bytes;
        /// Authenticate compares the device's reply with its uppercase hex form.
        /// </summary>
        public byte[] AuthToken;
        public int ActiveProfileId { get; set; }
        public int ActiveKeyId { get; set; }
        public string Com { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Status is derived from this flag. Both notifications are raised only on a real change,
        /// so setting the same value again causes no UI update.
        /// </summary>
        public bool Connected
        {
            get
            {
                return _connected;
            }

            set
            {
                if (_connected != value)
                {
                    _connected = value;
                    Status = _connected ? Resource.Connected : Resource.Disconnected;
                    OnPropertyChanged("Status");
                    OnPropertyChanged("Connected");
                }
            }
        }
        public int Version
        {
            get
            {
                return _version;
            }

            set
            {
                if (_version != value)
                {
                    _version = value;
                    OnPropertyChanged("Version");
                }
            }
        }
        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged("Id");
                }
            }
        }
        public string Type
        {
            get
            {
                return _type;
            }

            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged("Type");
                }
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        public string DriveName
        {
            get
            {
                return _driveName;
            }

            set
            {
                if (_driveName != value)
                {
                    _driveName = value;
                    OnPropertyChanged("DriveName");
                }
            }
        }
        public bool AuthenticateResult
        {
            get
            {
                return _authenticateResult;
            }

            set
            {
                if (_authenticateResult != value)
                {
                    _authenticateResult = value;
                    OnPropertyChanged("AuthenticateResult");
                }
            }
        }


        public bool NeedQueueId;

        public string GetDevicePath()
        {
            return DriveName;
        }

        /// <summary>
        /// Only a ready removable drive of at most 3,200,000 bytes whose root name equals DriveName
        /// counts; 0 is returned when DriveName is null or empty, or when no drive matches.
        /// </summary>
        public long GetAvailableSpace()
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            foreach (DriveInfo d in allDrives)
            {
                if (d.IsReady == true && d.DriveType == System.IO.DriveType.Removable && d.TotalSize <= 3200000
                            && DriveName != null && DriveName.Length > 0 && d.Name.Equals(DriveName))
                {
                    return d.AvailableFreeSpace;
                }
            }
            return 0;
        }

        /// <summary>
        /// volName is a drive root such as "E:\", so with Id "AB" the checked path is
        /// "E:\configs\AB".
        /// </summary>
        private bool ContainIdFile(string volName)
        {
            string result = volName + "configs\\" + Id;
            Trace.WriteLine(result + (File.Exists(result) ? " Found" : " Not Found"));
            return (File.Exists(result));
        }

        /// <summary>
        /// Scans ready removable drives under 3,200,000 bytes and stops at the first one that
        /// matches. This runs from Authenticate, after Id, Type and Version have been set.
        /// </summary>
        public void FindDeviceVolume()
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            foreach (DriveInfo d in allDrives)
            {
                if (d.IsReady == true && d.DriveType == System.IO.DriveType.Removable && d.TotalSize < 3200000)
                {
                    // For the wired 8-key type below firmware 22, the first small removable drive
                    // is taken without the ID file check. Every other device must have
                    // configs\<Id> on the volume.
                    if(Version < 22 && Type[0] == device_type_8_key)
                    {
                        DevicePort.WriteLog("Old version firmware, VOl = " + d.Name + " guessVol = " + DriveName);
                        DriveName = d.Name;
                        return;
                    }
                    else
                    {
                        if (ContainIdFile(d.Name))
                        {
                            DriveName = d.Name;
                            DevicePort.WriteLog("Match ID and VOl = " + DriveName);
                            return;
                        }
                    }
                }
            }
            // If no drive matches, DriveName keeps its previous value.
            DevicePort.WriteLog("Did not found device volume [" + Id + "] : ver = " + Version + " name = " + Name);
        }
        /// <summary>
        /// Default only; the constructor overwrites it, and each Profile is built with this count.
        /// </summary>
        public int NumOfKeys = 8;
        /// <summary>
        /// The HMAC-SHA256 key for CalculateAuthToken. The device's reply matches only if it was
        /// computed with the same key bytes.
        /// </summary>
        private byte[] Key = Encoding.UTF8.GetBytes("<DEVICE_AUTH_KEY>");
        /// <summary>
        /// Profiles are built before the port, so the DevicePort is handed a device that already
        /// has all its profiles.
        /// </summary>
        public Device(string com, int numOfKeys, int numOfProfiles, string driveName, PcInfo pcinfo)
        {
            Com = com;
            NumOfKeys = numOfKeys;
            this.numOfProfiles = numOfProfiles;
            DriveName = driveName;
            // Slot i holds profile id i + 1, which is why the getters below subtract 1.
            profiles = new Profile[numOfProfiles];
            for (int i = 0; i < numOfProfiles; i++)
            {
                profiles[i] = new Profile(this, i + 1, NumOfKeys);
            }
            Port = new DevicePort(this, pcinfo);
            GotAuthResponseFromDevice = false;
            AuthenticateResult = false;
            // Type starts non-empty, so the Type[0] checks elsewhere find a character before
            // SetType is called.
            Type = "Unknow";
        }

        /// <summary>
        /// Content is sent only while a port exists and Connected is true. Otherwise it is dropped
        /// with a log line. Exceptions from the port are logged and not rethrown, so callers never
        /// learn that a write failed.
        /// </summary>
        public void Write(byte[] content)
        {
            try
            {
                if (Port != null && Connected)
                {
                    Port.Write(content);
                }
                else
                {
                    Trace.WriteLine("Write failed, content lost : " + content);
                    DevicePort.WriteLog("Write failed, content lost : " + content);
                }
            }
            catch (Exception e)
            {
                DevicePort.WriteLog("Port Write Exception : " + e.ToString());
            }
        }
        public DevicePort Port;
        private Profile[] profiles;
        private int numOfProfiles;

        public void QuereVersion()
        {
            Command2Device cmd = new Command2Device();
            byte[] cmd_content = cmd.ConstructCmd(c2d_quere_version);
            Write(cmd_content);
        }
        public void QuereDeviceId()
        {
            Command2Device cmd = new Command2Device();
            byte[] cmd_content = cmd.ConstructCmd(c2d_quere_id);
            Write(cmd_content);
        }

        /// <summary>
        /// The same Unix-second string is hashed locally and sent to the device. The device must
        /// hash that exact string with the Id for its reply to match.
        /// </summary>
        public void QuereAuthenticateDevice()
        {
            DateTimeOffset now = new DateTimeOffset(DateTime.UtcNow);
            long unixSecond = now.ToUnixTimeSeconds();
            // The token is computed before the command goes out, so AuthToken is ready when the
            // reply reaches Authenticate.
            CalculateAuthToken(unixSecond.ToString());

            Command2Device cmd = new Command2Device();
            byte[] cmd_content = cmd.ConstructCmd(c2d_authenticate, unixSecond.ToString());
            Write(cmd_content);
        }
        public void QuereDeviceType()
        {
            Command2Device cmd = new Command2Device();
            byte[] cmd_content = cmd.ConstructCmd(c2d_quere_type);
            Write(cmd_content);
        }

        /// <summary>
        /// ActiveProfileId is 1-based. Any value outside 1..numOfProfiles gives null instead of an
        /// index error.
        /// </summary>
        public Profile GetActiveProfile()
        {
            if (profiles != null && ActiveProfileId >= 1 && ActiveProfileId <= numOfProfiles)
            {
                return profiles[ActiveProfileId - 1];
            }
            return null;
        }
        public KeyCfg GetActiveKey()
        {
            Trace.WriteLine("Device.GetActiveKey : " + ActiveProfileId + "." + ActiveKeyId);
            Profile profile = GetActiveProfile();
            if (profile != null)
            {
                // ActiveKeyId is passed on unchanged; DevicesManager starts it at 0.
                return profile.GetKey(ActiveKeyId);
            }
            return null;
        }
        public Profile GetProfile(int profile_id)
        {
            if (profiles != null && profile_id >= 1 && profile_id <= numOfProfiles)
            {
                return profiles[profile_id - 1];
            }
            return null;
        }
        public KeyCfg GetKey(int profile_id, int key_id)
        {

            Profile profile = GetProfile(profile_id);
            if (profile != null)
            {
                return profile.GetKey(key_id);
            }
            return null;
        }

        /// <summary>
        /// Profiles are visited in slot order, profile 1 first. With no profiles the callback never
        /// runs.
        /// </summary>
        public void EachProfileDo(Action<Profile> onEachProfile)
        {
            if (numOfProfiles > 0)
            {
                if (profiles != null && profiles.Length > 0)
                {
                    foreach (var profile in profiles)
                    {
                        onEachProfile(profile);
                    }
                }
            }
        }

        /// <summary>
        /// The local id changes even when Write drops the command because the device is
        /// disconnected.
        /// </summary>
        public void SetActiveProfileId(int profile_id)
        {
            ActiveProfileId = profile_id;
            Command2Device cmd = new Command2Device();
            Write(cmd.ConstructCmd(c2d_change_profile, profile_id.ToString()));
        }

        private void GetKeyCfg(KeyCfg key)
        {
            key.ImportConfigFile();
        }
        private void OnEachProfile(Profile profile)
        {
            if (profile != null )
            {
                profile.EachKeyDo(GetKeyCfg);
            }
        }

        /// <summary>
        /// Each key of each profile imports its config file, profile by profile in slot order.
        /// </summary>
        public void GetAllKeyCfgs()
        {
            EachProfileDo(OnEachProfile);
        }

        /// <summary>
        /// Only sends the network name and password in one c2d_wifi_config command.
        /// </summary>
        public void UpdateFirmware(string ssid, string pw)
        {
            Command2Device cmd = new Command2Device();
            byte[] cmd_content = cmd.ConstructCmd(c2d_wifi_config, ssid, pw);
            Write(cmd_content);
        }

        /// <summary>
        /// Called by DevicesManager after the device's COM port disappears.
        /// </summary>
        public void Stop()
        {
            Port.stop();
        }

        public void SetId(string id)
        {
            Id = id;
        }

        /// <summary>
        /// The first character of Type selects one of these codes, as set by SetType.
        /// </summary>
        public const char device_type_8_key = '1';
        public const char device_type_wireless_dongle = '2';
        public const char device_type_4_key_wireless = '3';
        public const char device_type_8_key_wireless = '4';
        public const char device_type_knob = '5';

        /// <summary>
        /// Type and Name are set together. type must be non-empty because its first character is
        /// read.
        /// </summary>
        public void SetType(string type)
        {
            Type = type;
            switch (type[0])
            {
                case device_type_8_key:
                    Name = Resource.DevType8Key;    break;

                case device_type_wireless_dongle:
                    Name = Resource.DevTypeDongle;  break;

                case device_type_4_key_wireless:
                    Name = Resource.DevType4Key;    break;

                case device_type_8_key_wireless:
                    Name = Resource.DevType8KeyWireless;    break;

                case device_type_knob:
                    Name = Resource.DevTypeKnob;    break;

                // An unrecognised code sets Type to "Unknown" and leaves Name as it was.
                default:
                    Type = "Unknown"; break;
            }
        }

        public bool IsDongle()
        {
            return Type != null && Type[0] == device_type_wireless_dongle;
        }

        /// <summary>
        /// Concatenates the arrays, first then second; for example {1,2} and {3} give {1,2,3}.
        /// </summary>
        private byte[] Combine(byte[] first, byte[] second)
        {
            byte[] ret = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }
        /// <summary>
        /// Uppercase hex, two characters per byte; for example {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        private string ByteToString(byte[] buff)
        {
            char[] chars = new char[buff.Length * 2];
            for (int i = 0; i < buff.Length; i++)
            {
                var hex = buff[i].ToString("X2");
                chars[i * 2] = hex[0];
                chars[i * 2 + 1] = hex[1];
            }
            return new string(chars);
        }

        /// <summary>
        /// The message is the UTF-8 bytes of the timestamp followed by those of Id; for example
        /// "123" and "AB" hash the bytes of "123AB". Id must be set before this runs.
        /// </summary>
        private void CalculateAuthToken(string timestamp)
        {
            HMACSHA256 hmac = new HMACSHA256(Key);

            byte[] buff_t = Encoding.UTF8.GetBytes(timestamp);
            byte[] buff_id = Encoding.UTF8.GetBytes(Id);
            byte[] msg = Combine(buff_t, buff_id);

            AuthToken = hmac.ComputeHash(msg);
        }

        /// <summary>
        /// Compares the device's reply with the token from the latest QuereAuthenticateDevice call.
        /// The volume search and the UI callback run whatever the result, and the result is
        /// returned before onAuthenticated runs.
        /// </summary>
        public bool Authenticate(string token)
        {
            GotAuthResponseFromDevice = true;

            // The reply is uppercased because ByteToString produces uppercase hex, so a lowercase
            // reply still matches.
            string device_token = token.ToUpper();
            bool result = device_token.Equals(ByteToString(AuthToken));
            if (result)
            {
                Trace.WriteLine("认证成功");
                AuthenticateResult = true;
            }
            else
            {
                DevicePort.WriteLog("认证失败 [" + Id + "] Token should be : " + ByteToString(AuthToken) + " but it is " + device_token);
                AuthenticateResult = false;
            }
            // Runs before onAuthenticated is posted, so the icon copy there uses the volume found
            // now.
            FindDeviceVolume();
            // BeginInvoke queues the call on the UI dispatcher at Background priority, so the main
            // window and the file copies run on the UI thread.
            App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                onAuthenticated();
            }));
            return result;
        }

        /// <summary>
        /// The main window is told first, then any missing default icons are copied to the device
        /// volume.
        /// </summary>
        public void onAuthenticated()
        {
            ((MainWindow)(App.Current.MainWindow)).onDeviceAuthenticated(this);
            CopyIconsToDevice();
        }

        /// <summary>
        /// Returns true only after a successful authentication. Otherwise it shows one message box,
        /// chosen by whether a reply came and by Type and Version, and returns false.
        /// </summary>
        public bool CheckNotFakeOne()
        {
            bool ret = false;
            bool versionTooLow = false;
            if (AuthenticateResult)
            {
                ret = true; 
            }
            else
            {
                if (GotAuthResponseFromDevice)
                {//认证未通过
                    MessageBox.Show(Resource.AuthFailedContent, Resource.AuthFailedCaption, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Yes);
                }
                else
                {
                    // Only the wired 8-key type (versions 1 to 23) and the 4-key wireless type
                    // (version 1) can count as too old. For example, 8-key version 23 gives the
                    // version message, and version 24 gives the auth-failed warning.
                    switch (Type[0])
                    {
                        case device_type_8_key:
                            versionTooLow = Version < 24 && Version > 0; break;
                        case device_type_4_key_wireless:
                            versionTooLow= Version < 2 && Version > 0; break;
                        case device_type_wireless_dongle:
                            break;
                        case device_type_8_key_wireless:
                            break;
                        case device_type_knob:
                            break;
                        default: Type = "Unknown"; break;
                    }
                    if (versionTooLow)
                    {
                        MessageBox.Show(Resource.VersionTooLow, Resource.VersionTooLowCaption, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Yes);
                    }
                    else
                    {
                        // Version 0 gets its own factory-mode message, which is why the checks
                        // above require Version > 0.
                        if (Version == 0)
                        {
                            MessageBox.Show(Resource.FactoryMode, Resource.FactoryModeCaption, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Yes);
                        }
                        else
                        {
                            MessageBox.Show(Resource.AuthFailedContent, Resource.AuthFailedCaption, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Yes);
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// A dongle shows only its name. Other devices add their drive root, for example "Name -
        /// E:\".
        /// </summary>
        public override string ToString()
        {
            if (Type[0] == device_type_wireless_dongle)
            {
                return Name;
            }
            return Name + " - " + DriveName;
        }

        public Profile[] GetProfiles()
        {
            return profiles;
        }

        public void Reboot()
        {
            Command2Device cmd = new Command2Device();
            byte[] cmd_content = cmd.ConstructCmd(c2d_reboot);
            Write(cmd_content);
        }
        
        public void SetBrightTheme(bool is_bright_theme)
        {
            Command2Device cmd = new Command2Device();
            byte[] cmd_content = cmd.ConstructCmd(c2d_set_bright_theme, is_bright_theme);
            Write(cmd_content);
        }
        public void ClearPairedDongle()
        {
            Command2Device cmd = new Command2Device();
            byte[] cmd_content = cmd.ConstructCmd(c2d_clear_paired_dongle);
            Write(cmd_content);
        }

        /// <summary>
        /// Only the 8-key types get icons, and only files missing on the device are copied. The
        /// ".\defaults" sources resolve against the current working directory. An exception ends
        /// the remaining copies and skips the reboot.
        /// </summary>
        public void CopyIconsToDevice()
        {
            string devicePath = GetDevicePath();
            if (devicePath != null)
            {
                // Read before any copy, so a device without profile.png is rebooted after the
                // icons are added.
                bool need_reboot = !File.Exists(devicePath + "app_icons\\profile.png");
                try
                {
                    if (Type[0] == device_type_8_key || Type[0] == device_type_8_key_wireless)
                    {

                        if (!File.Exists(devicePath + "app_icons\\profile.png"))
                        {
                            File.Copy(".\\defaults\\profile.png", devicePath + "app_icons\\profile.png");
                        }
                        if(!File.Exists(devicePath + "app_icons\\clock.png"))
                        {
                            File.Copy(".\\defaults\\clock.png", devicePath + "app_icons\\clock.png");
                        }
                        if (!File.Exists(devicePath + "app_icons\\cpu.png"))
                        {
                            File.Copy(".\\defaults\\cpu.png", devicePath + "app_icons\\cpu.png");
                        }
                        if (!File.Exists(devicePath + "app_icons\\gpu.png"))
                        {
                            File.Copy(".\\defaults\\gpu.png", devicePath + "app_icons\\gpu.png");
                        }
                        if (!File.Exists(devicePath + "app_icons\\bg_dark.bin"))
                        {
                            File.Copy(".\\defaults\\bg_dark.bin", devicePath + "app_icons\\bg_dark.bin");
                        }
                        if (Type[0] == device_type_8_key_wireless)
                        {
                            if (!File.Exists(devicePath + "app_icons\\wireless.png"))
                            {
                                File.Copy(".\\defaults\\wireless.png", devicePath + "app_icons\\wireless.png");
                            }
                        }
                        // Reboot sends its command through Write, so it is dropped if the device
                        // is disconnected.
                        if (need_reboot)
                        {
                            Reboot();
                        }
                    }
                }
                catch(Exception e)
                {
                    Trace.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// The old file is deleted first because File.Copy without overwrite throws when the target
        /// exists. Errors are traced, not rethrown, so a bulk copy goes on with the next file.
        /// </summary>
        private void OverideCopy(string src, string dst)
        {
            Trace.WriteLine("OverideCopy : " + src + " -> " + dst);
            try
            {
                if (File.Exists(dst))
                {
                    File.Delete(dst);
                }
                File.Copy(src, dst);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }
        /// <summary>
        /// Copies the device's *.png icons and *.txt configs into folders named after Id under the
        /// executable's directory, replacing files of the same name. A missing source folder makes
        /// Directory.GetFiles throw out of this method.
        /// </summary>
        public void Syn2Computer()
        {
            string destPath = null;
            string destFile = null;
            string sourPath = null;
            string filename = null;
            
            destPath = PcInfo.GetExecutableDir() + "\\app_icons\\" + Id;
            sourPath = GetDevicePath() + "app_icons";
            var pngFiles = Directory.GetFiles(sourPath, "*.png");
            foreach(var f in pngFiles)
            {
                // The file name is taken after the last backslash; for example
                // "E:\app_icons\cpu.png" gives "cpu.png".
                filename = f.Substring(f.LastIndexOf("\\") + 1);
                destFile = destPath + "\\" + filename;
                Trace.WriteLine("Syn2Computer : " + sourPath + " -> " + destPath);
                OverideCopy(f, destFile);
            }
            destPath = PcInfo.GetExecutableDir() + "\\configs\\" + Id;
            sourPath = GetDevicePath() + "configs";
            var cfgFiles = Directory.GetFiles(sourPath, "*.txt");
            foreach( var f in cfgFiles)
            {
                filename = f.Substring(f.LastIndexOf("\\") + 1);
                destFile = destPath + "\\" + filename;
                Trace.WriteLine("Syn2Computer : " + sourPath + " -> " + destPath);
                OverideCopy(f, destFile);
            }
        }
        /// <summary>
        /// Linear mapping. For example, mapping 50 from 0..100 onto 0..255 gives scale 2.55 and
        /// 127.5, truncated to 127. Equal original ends divide by zero.
        /// </summary>
        public int ConvertRange(int originalStart, int originalEnd, int newStart, int newEnd, int value)
        {
            double scale = (double)(newEnd - newStart) / (originalEnd - originalStart);
            return (int)(newStart + (value - originalStart) * scale);
        }
        /// <summary>
        /// R, G and B become six hex digits, and alpha is appended in decimal. For example, R=255
        /// G=0 B=16 A=255 gives "FF0010255".
        /// </summary>
        public void SetRgbColor(System.Windows.Media.Color color)
        {
            Trace.WriteLine("setrgb: " + color.ToString());
            string full_color_string = BitConverter.ToString(new byte[] { color.R, color.G, color.B }).Replace("-", string.Empty);
            full_color_string += color.A.ToString();
            Trace.WriteLine(full_color_string);

            Command2Device cmd = new Command2Device();
            byte[] cmd_content = cmd.ConstructCmd(c2d_rgb_color, full_color_string);
            Write(cmd_content);
        }
        /// <summary>
        /// The index is sent as its decimal string, without any range check here.
        /// </summary>
        public void SetRgbMode(int mode_idx)
        {
            Trace.WriteLine(" mode_idx=" + mode_idx);
            Command2Device cmd = new Command2Device();
            byte[] cmd_content = cmd.ConstructCmd(c2d_rgb_mode, mode_idx.ToString());
            Write(cmd_content);
        }
    }
}
