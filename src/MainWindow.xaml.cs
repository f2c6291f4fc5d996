/*
 * Lists the keypads and lets the user edit the keys of the selected one. Selecting a keypad loads
 * its profiles, selecting a profile makes it active on the keypad and lists its keys, and
 * selecting a key binds the editor and asks the keypad for that key's alias and script. Every
 * write to a key first goes through KeyToWrite. A one-second dispatcher timer reads the caption of
 * the foreground window and moves each keypad to the matching profile, using DynamicProfileConfigs
 * cached per device id, or else to the default profile from the settings.
 */
using Microsoft.Win32;
using ObdaRia.Comunication;
using ObdaRia.Model;
using ObdaRia.ModelView;
using ObdaRia.utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ObdaRia
{
    /// <summary>
    /// The keypads found, their commands, and the editor of the keys of the selected one.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One row of the key list: the key and its icon on the PC.
        /// </summary>
        public class KeyRow
        {
            /// <summary>
            /// The list does not watch the icon file, so ShowSelectedIcon replaces Icon and
            /// refreshes the list after an icon changes.
            /// </summary>
            public KeyCfg Key { get; set; }
            public BitmapImage? Icon { get; set; }
        }

        private readonly DevicesManager _dm = new DevicesManager();
        /// <summary>
        /// Bound to ui_devices and changed only through the onDevice handlers; the closing code and
        /// the timer walk _dm._devices instead.
        /// </summary>
        private readonly ObservableCollection<Device> _devices = new ObservableCollection<Device>();
        /// <summary>
        /// Made in Window_Loaded, so it is still null before then; Settings_Click allows for that.
        /// </summary>
        private PcInfo? _pcinfo;

        /// <summary>
        /// A DispatcherTimer, so its ticks run on the UI thread; onDynamicProfileEnabledUpdated
        /// starts and stops it.
        /// </summary>
        private readonly DispatcherTimer _dynamicProfileTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Keyed by device id, with "" for a device without one; dropping an entry makes the next
        /// tick read that keypad's JSON file again.
        /// </summary>
        private readonly Dictionary<string, DynamicProfileConfigs> _dynamicProfileConfigs = new Dictionary<string, DynamicProfileConfigs>();
        /// <summary>
        /// The profile id chosen when no keyword matches the caption.
        /// </summary>
        private int _dynamicProfileDefault;

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// CharSet.Unicode binds the wide version, so non-ASCII titles arrive intact.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        public MainWindow()
        {
            InitializeComponent();
            ui_devices.ItemsSource = _devices;
            _dynamicProfileTimer.Tick += DynamicProfileTimer_Tick;
            var settings = new Settings();
            settings.Load();
            // The timer follows the saved setting from the start, before the window is shown.
            _dynamicProfileDefault = settings.DynamicProfileSwithingDefaultProfile;
            onDynamicProfileEnabledUpdated(settings.EnableDynamicProfileSwitching);
        }

        private Device? SelectedDevice => ui_devices.SelectedItem as Device;
        private KeyCfg? SelectedKey => (ui_keys.SelectedItem as KeyRow)?.Key;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Made once the window has loaded and handed to the USB listener.
            _pcinfo = new PcInfo();
            _dm.StartToListenUsbEvent(_pcinfo);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The timer stops first, so no tick switches the profile of a keypad while it is being
            // stopped.
            _dynamicProfileTimer.Stop();
            _dm.StopListening();
            foreach (Device dev in _dm._devices.ToArray())
            {
                dev.Stop();
            }
        }

        public void onDeviceInserted(Device dev)
        {
            _devices.Add(dev);
            // The first keypad inserted becomes the selection, which also shows its profiles.
            if (SelectedDevice == null)
            {
                ui_devices.SelectedItem = dev;
            }
        }

        public void onDeviceRemoved(string comName)
        {
            // ToList copies the matches, because removing from _devices while the Where query
            // enumerates it would throw.
            foreach (Device dev in _devices.Where(d => d.Com == comName).ToList())
            {
                _devices.Remove(dev);
            }
        }

        /// <summary>
        /// The keypad's name, volume and id are known now: its entry and, when it is selected, its
        /// keys are shown again.
        /// </summary>
        public void onDeviceAuthenticated(Device dev)
        {
            int index = _devices.IndexOf(dev);
            if (index < 0)
            {
                return;
            }
            // Removing the selected entry clears the selection, so it is noted beforehand and
            // restored afterwards.
            bool selected = dev == SelectedDevice;
            // Removing and reinserting at the same index makes the list draw the entry again with
            // its new name.
            _devices.RemoveAt(index);
            _devices.Insert(index, dev);
            if (selected)
            {
                ui_devices.SelectedItem = dev;
            }
        }

        private void Device_Selected(object sender, RoutedEventArgs e)
        {
            Device? dev = SelectedDevice;
            // A dongle has no keys.
            ui_profiles.ItemsSource = dev == null || dev.IsDongle() ? null : dev.GetProfiles();
            // ItemsSource is only non-null when dev is a keypad, so dev is set whenever
            // GetActiveProfile is called.
            ui_profiles.SelectedItem = ui_profiles.ItemsSource == null ? null : dev.GetActiveProfile();
        }

        private void Profile_Selected(object sender, RoutedEventArgs e)
        {
            Device? dev = SelectedDevice;
            var profile = ui_profiles.SelectedItem as Profile;
            // A command goes out only on a real change, so Device_Selected choosing the already
            // active profile writes nothing.
            if (dev != null && profile != null && profile.Id != dev.ActiveProfileId)
            {
                dev.SetActiveProfileId(profile.Id);
            }
            ShowKeys();
        }

        private void ShowKeys()
        {
            var profile = ui_profiles.SelectedItem as Profile;
            // Each key gets a new row whose icon is loaded from its file.
            ui_keys.ItemsSource = profile?.Keys.Select(key => new KeyRow { Key = key, Icon = key.Icon.GetBitMapImage() }).ToList();
        }

        private void Key_Selected(object sender, RoutedEventArgs e)
        {
            KeyCfg? key = SelectedKey;
            // A null key still clears the editor's binding and disables it.
            ui_key_editor.DataContext = key;
            ui_key_editor.IsEnabled = key != null;
            if (key == null)
            {
                return;
            }
            ShowAction(key);
            // The replies update Alias and Script later, and the bound editor shows them.
            key.Query();
        }

        private void ShowAction(KeyCfg key)
        {
            // The index mapping (0 none, 1 web site, 2 close app) must match Action_Selected and
            // the order of the combo box items.
            ui_action.SelectedIndex = key.Action is AccessWebSiteAction ? 1 : key.Action is CloseAppAction ? 2 : 0;
            KeyAction? action = key.Action;
            ui_parameter_panel.Visibility = action == null ? Visibility.Collapsed : Visibility.Visible;
            ui_parameter_title.Text = action?.ParameterTitle;
            ui_parameter.ToolTip = action?.ParameterHint;
            ui_parameter.Text = action?.Parameter ?? "";
            ui_browse.Visibility = action?.ParameterShowButton == true ? Visibility.Visible : Visibility.Collapsed;
            ui_browse.Content = action?.ParameterButtonContent;
        }

        private void Action_Selected(object sender, RoutedEventArgs e)
        {
            KeyCfg? key = SelectedKey;
            if (key == null)
            {
                return;
            }
            switch (ui_action.SelectedIndex)
            {
                case 1:
                    // An action of the same kind is kept, so reselecting it does not lose its
                    // parameter.
                    if (!(key.Action is AccessWebSiteAction)) key.Action = new AccessWebSiteAction("");
                    break;
                case 2:
                    if (!(key.Action is CloseAppAction)) key.Action = new CloseAppAction("");
                    break;
                default:
                    // Covers index 0 and -1, when nothing is chosen.
                    key.Action = null;
                    break;
            }
            ShowAction(key);
        }

        private void Parameter_Changed(object sender, RoutedEventArgs e)
        {
            if (SelectedKey?.Action is KeyAction action)
            {
                action.Parameter = ui_parameter.Text;
            }
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Programs (*.exe)|*.exe|All files (*.*)|*.*" };
            if (dialog.ShowDialog() == true)
            {
                // Only fills the box; the path becomes the parameter where the box's text is
                // copied into the action.
                ui_parameter.Text = dialog.FileName;
            }
        }

        private void SpecialKey_Click(object sender, RoutedEventArgs e)
        {
            KeyCfg? key = SelectedKey;
            if (key == null)
            {
                return;
            }
            var window = new SpecialKeySelectionWindow { Owner = this };
            window.ShowDialog();
            // The keyword goes on a new line after any script: "a" with keyword "k" becomes
            // "a\nk".
            if (window.GetSelectedSpecialKey(out string keyword, out _) && !string.IsNullOrEmpty(keyword))
            {
                key.Script = key.Script.Length > 0 ? key.Script + "\n" + keyword : keyword;
            }
        }

        /// <summary>
        /// The selected key, when the keypad passes CheckNotFakeOne: nothing is written to the keys
        /// of a keypad that does not.
        /// </summary>
        private KeyCfg? KeyToWrite()
        {
            KeyCfg? key = SelectedKey;
            // Thanks to &&, CheckNotFakeOne runs only when a key is selected.
            return key != null && SelectedDevice!.CheckNotFakeOne() ? key : null;
        }

        private void ShowSelectedIcon()
        {
            if (ui_keys.SelectedItem is KeyRow row)
            {
                row.Icon = row.Key.Icon.GetBitMapImage();
                // KeyRow does not notify, so the list is redrawn to show the new bitmap.
                ui_keys.Items.Refresh();
            }
        }

        private void ChooseIcon_Click(object sender, RoutedEventArgs e)
        {
            KeyCfg? key = KeyToWrite();
            var dialog = new OpenFileDialog { Filter = "PNG (*.png)|*.png" };
            // The || order keeps the file dialog from opening when no key may be written.
            if (key == null || dialog.ShowDialog() != true)
            {
                return;
            }
            KeyIcon icon = key.Icon;
            // The PNG is copied into the PC's icon first, then to the keypad.
            icon.CopyToApp(dialog.FileName);
            icon.CopyToDevice(SelectedDevice);
            ShowSelectedIcon();
        }

        private void DeleteIcon_Click(object sender, RoutedEventArgs e)
        {
            KeyCfg? key = KeyToWrite();
            if (key != null)
            {
                key.Icon.Delete(SelectedDevice);
                ShowSelectedIcon();
            }
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            KeyCfg? key = KeyToWrite();
            if (key == null)
            {
                return;
            }
            new ImportKeyCfgWindow(SelectedDevice!.Id, key.ProfileId, key.KeyId) { Owner = this }.ShowDialog();
            // The imported file is read and saved, so its alias, script and icon reach the keypad.
            key.ImportConfigFile();
            ShowAction(key);
            SaveKey(key);
            ShowSelectedIcon();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            KeyCfg? key = KeyToWrite();
            if (key != null)
            {
                SaveKey(key);
            }
        }

        private static void SaveKey(KeyCfg key)
        {
            if (!key.Save())
            {
                // Save fails only when an action rejects its parameter, so Action is set here; the
                // hint is shown, or the title when there is no hint, under the action's name.
                MessageBox.Show(key.Action!.ParameterHint ?? key.Action.ParameterTitle, key.Action.Name);
            }
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            new SettingsWindow { Owner = this }.ShowDialog();
            var settings = new Settings();
            settings.Load();
            // The new refresh rate applies only once the window has loaded.
            _pcinfo?.SetSendFrequency(settings.GetPcinfoRefreshFreqInSec());
        }

        private void Rgb_Click(object sender, RoutedEventArgs e)
        {
            new RGBSettingsWindow(SelectedDevice) { Owner = this }.ShowDialog();
        }

        private void DynamicProfiles_Click(object sender, RoutedEventArgs e)
        {
            new DynamicProfileSetup(_dm) { Owner = this }.ShowDialog();
        }

        private void Reboot_Click(object sender, RoutedEventArgs e)
        {
            SelectedDevice?.Reboot();
        }

        private void BrightTheme_Click(object sender, RoutedEventArgs e)
        {
            SelectedDevice?.SetBrightTheme(ui_bright_theme.IsChecked == true);
        }

        private void ClearPairedDongle_Click(object sender, RoutedEventArgs e)
        {
            SelectedDevice?.ClearPairedDongle();
        }

        private void FirmwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            var settings = new Settings();
            settings.Load();
            // The Wi-Fi name and password come from the saved settings.
            SelectedDevice?.UpdateFirmware(settings.Ssid, settings.Pw);
        }

        private void Sync_Click(object sender, RoutedEventArgs e)
        {
            Device? dev = SelectedDevice;
            if (dev == null)
            {
                return;
            }
            try
            {
                // A failure is only traced; the keys are listed again either way.
                dev.Syn2Computer();
                dev.GetAllKeyCfgs();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
            ShowKeys();
        }

        /// <summary>
        /// The title of the window in the foreground.
        /// </summary>
        public string GetLastActiveWindowCaption()
        {
            // Titles longer than 255 characters are cut, and a failed call leaves an empty string.
            var caption = new StringBuilder(256);
            GetWindowText(GetForegroundWindow(), caption, caption.Capacity);
            return caption.ToString();
        }

        public void onDynamicProfileEnabledUpdated(bool enabled)
        {
            if (enabled)
            {
                _dynamicProfileTimer.Start();
            }
            else
            {
                _dynamicProfileTimer.Stop();
            }
        }

        /// <summary>
        /// The keypad's keywords are read again at the next tick; with no keypad chosen, only the
        /// default profile changes.
        /// </summary>
        public void onDynamicProfileConfigUpdated(Device? dev)
        {
            // A null device removes the "" entry that the timer uses for keypads without an id.
            _dynamicProfileConfigs.Remove(dev?.Id ?? "");
            var settings = new Settings();
            settings.Load();
            _dynamicProfileDefault = settings.DynamicProfileSwithingDefaultProfile;
        }

        /// <summary>
        /// Each keypad follows the window in the foreground: the profile whose keyword its caption
        /// contains, else the default profile.
        /// </summary>
        private void DynamicProfileTimer_Tick(object? sender, EventArgs e)
        {
            // Read once per tick, so every keypad is matched against the same caption.
            string caption = GetLastActiveWindowCaption();
            // USB events change the list on another thread.
            foreach (Device dev in _dm._devices.ToArray())
            {
                string devId = dev.Id ?? "";
                // A keypad's keywords are loaded from its file the first time it is seen and then
                // reused.
                if (!_dynamicProfileConfigs.TryGetValue(devId, out DynamicProfileConfigs? configs))
                {
                    configs = new DynamicProfileConfigs(devId);
                    _dynamicProfileConfigs[devId] = configs;
                }
                // The first keyword contained in the caption wins: with keyword "Excel" for
                // profile 2, the caption "Book1 - Excel" selects profile 2.
                int profileId = configs.GetProfileIdByCaption(caption) ?? _dynamicProfileDefault;
                // Writing only on change keeps the timer from sending a command each second.
                if (profileId != dev.ActiveProfileId)
                {
                    dev.SetActiveProfileId(profileId);
                }
            }
        }
    }
}
