/*
 * A settings window for dynamic profile switching. The user ties a keyword, typed in, taken from
 * an installed app's name or copied from the last active window's caption, to one of the selected
 * device's profiles. Keywords live in a DynamicProfileConfigs object built for the chosen device's
 * Id. It is rebuilt whenever the device changes, and it saves the previous device's entries first.
 * The enable checkbox and the default profile change the in-memory settings at once, but they are
 * written to disk only by Save_click. Save_click also writes the config and tells the main window.
 */
using ObdaRia.Comunication;
using ObdaRia.Model;
using ObdaRia.Properties;
using ObdaRia.utilities;
using IWshRuntimeLibrary;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ObdaRia.ModelView 
{
    public partial class DynamicProfileSetup : Window
    {
        private DevicesManager DM;
        private Device _device;
        private Profile _profile;
        private GetInstalledAppHelper.DynamicFollowingApp _application;
        private GetInstalledAppHelper Iph = new GetInstalledAppHelper();
        /// <summary>
        /// Keyword config for the selected device. It is null while no device is selected, so
        /// UpdateConfig and Save_click only reach it behind a device check.
        /// </summary>
        private DynamicProfileConfigs Dpc;
        /// <summary>
        /// Caption of the most recent window other than this one. It stays null until a timer tick
        /// has seen such a window.
        /// </summary>
        private string? LastCaption;
        private DispatcherTimer timer = new DispatcherTimer();
        private Settings settings = new Settings();

        public DynamicProfileSetup(DevicesManager dm)
        {
            InitializeComponent();
            DM = dm;
            settings.Load();
            DPS_Checkbox.IsChecked = settings.EnableDynamicProfileSwitching;

            // Set up the source and selection
            devices_combo.ItemsSource = dm._devices;
            if (dm._devices.Count > 0) devices_combo.SelectedIndex = 0;

            // Set up the source of the installed applications
            Iph.Get();
            Apps_Combo.ItemsSource = Iph.DynamicFollowingApps;

            Default_Layer_Combo.Items.Insert(0, Resource.Profile + " 1");
            Default_Layer_Combo.Items.Insert(1, Resource.Profile + " 2");
            Default_Layer_Combo.Items.Insert(2, Resource.Profile + " 3");
            Default_Layer_Combo.Items.Insert(3, Resource.Profile + " 4");
            Default_Layer_Combo.Items.Insert(4, Resource.Profile + " 5");
            // Settings keep the default profile as a 1-based number and the combo is 0-based. A
            // stored 3 selects index 2 ("Profile 3"), and a stored 0 or a negative value falls
            // back to index 0.
            Default_Layer_Combo.SelectedIndex = (settings.DynamicProfileSwithingDefaultProfile > 0) ? (settings.DynamicProfileSwithingDefaultProfile - 1) : 0;
            StartTimer();
        }

        private void timer_Tick(object sender, EventArgs e)
        {

            MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;

            string caption = mw.GetLastActiveWindowCaption();
            // The caption "DynamicProfileSetup" is skipped, so focusing this window does not
            // overwrite the caption the user may want to copy.
            if (caption != "DynamicProfileSetup")
            {
                LastCaption = caption;
                ActiveWindowName.Content = LastCaption;
            }
           
 
        }

        private void StartTimer()
        {
       
            // The main window is polled for the active caption once per second.
            this.timer.Interval = TimeSpan.FromSeconds(1);
            this.timer.Tick += new EventHandler(timer_Tick);
            this.timer.Start();
            // Stopped with the window, so it neither ticks on nor keeps the closed window alive.
            Closed += (sender, e) => this.timer.Stop();

        }


        public void Enable_DPS_Checked(object sender, RoutedEventArgs e)
        {
            // Only the in-memory flag changes here, and settings.Save() in Save_click persists it.
            // The main window is told at once.
            settings.EnableDynamicProfileSwitching = true;
            MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
            mw.onDynamicProfileEnabledUpdated(true);
        }

        public void Enable_DPS_Unchecked(object sender, RoutedEventArgs e)
        {
            settings.EnableDynamicProfileSwitching = false;
            MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
            mw.onDynamicProfileEnabledUpdated(false);
        }

        /// <summary>  The devs combo box was changed. Update the list of profiles. </summary>  
        public void Devs_Combo_Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            var combo = (ComboBox)sender;
            _device = (Device)combo.SelectedItem;
            Trace.WriteLine("dev : " + _device?.DriveName + " " + _device?.Id);
            ui_profile_list.ItemsSource = _device?.GetProfiles();

            // Only entries already in the old config are saved. A keyword still in the text box is
            // not folded in first, as Save_click does.
            if (Dpc != null) Dpc.Save(); // save current config of previous device

            // Keyword edits from now on belong to the newly selected device; with none selected
            // there are none.
            Dpc = _device == null ? null : new DynamicProfileConfigs(_device.Id);
            // The box is cleared so a keyword shown for the previous device's profile is not saved
            // against a profile of the new one.
            Keyword_TextBox.Text = "";
        }

        private void UpdateConfig()
        {
            // A device and a profile must both be selected. An empty text box is not null, so an
            // empty keyword is still written for the profile.
            if (_device != null && Keyword_TextBox.Text != null && _profile != null)
            {
                Dpc.Update(_profile.Id, _profile.Name, Keyword_TextBox.Text);
            }
                
        }

        public void Apps_Combo_Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            var combo = (ComboBox)sender;
            _application = (GetInstalledAppHelper.DynamicFollowingApp)combo.SelectedItem;
            // This only fills the box. The mapping is stored when Save_click runs UpdateConfig.
            Keyword_TextBox.Text = _application.Name;
            
        }

        /// <summary> The default profile combo box was changed </summary>   
        public void Default_Layer_Combo_Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            var combo = (ComboBox)sender;
            // Stored 1-based to match the constructor. Index 1 stores 2, and an index of -1 stores
            // 0, which the constructor reads back as the first profile.
            settings.DynamicProfileSwithingDefaultProfile = combo.SelectedIndex + 1;
  
        }

        /// <summary> The profile list is clicked by the user </summary>  
        public void Profile_Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            
            var list = sender as ListBox;
            _profile = (Profile)list.SelectedItem;
            if (_profile == null) return;
            // Shows the keyword already mapped to this profile, or an empty box when there is
            // none.
            Keyword_TextBox.Text = Dpc.GetAppNameByProfileId(_profile.Id) ?? "";
            
        }

        public void Save_click(object sender, RoutedEventArgs e)
        {
            // Pending keyword edits are folded into the config before it is written out; with no
            // device there is no config, and only the settings are saved.
            UpdateConfig();
            Dpc?.Save();
            settings.Save();
            MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
            // The main window receives the selected device, which may be null.
            mw.onDynamicProfileConfigUpdated(_device);   
        }

        public void CopyCaptionToKeyWord(object sender, RoutedEventArgs e)
        {
            // Nothing is copied until the timer has recorded a caption.
            if (LastCaption != null)
            {
                Keyword_TextBox.Text = LastCaption;
            }
        }


    }



}
