/*
 * A dialog that imports a stored key configuration into one key of one profile on a device. The
 * source can be the user's own configurations (MyCfgHelper) or a preset gallery (PresetsCfgHelper)
 * at the path kept in settings. Both sources are shown as lists of title and icon rows, built in
 * the helpers' order, so a list's SelectedIndex is also the index passed back to the helper.
 * Selecting in one list resets the other list's index, and Import uses whichever index is set.
 */
using ObdaRia.Comunication;
using ObdaRia.Model;
using ObdaRia.utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


namespace ObdaRia.ModelView
{
    public partial class ImportKeyCfgWindow : Window
    {
        /// <summary>
        /// One display row: a configuration's title and icon, bound by the two lists.
        /// </summary>
        public class CfgItem
        {
            private string? _Title;
            public string? Title { get { return _Title; } set { _Title = value; } }

            private BitmapImage? _ImageData;
            public BitmapImage? ImageData { get { return _ImageData; } set { _ImageData = value; } }
        }
        private string? DevId;
        private int ProfileId;
        private int KeyId;
        /// <summary>
        /// -1 means nothing is picked in that list. After either selection handler runs, at most
        /// one of the two indexes is 0 or above.
        /// </summary>
        private int SelectedCfgIdx = -1;
        private int SelectedPresetsCfgIdx = -1;
        private MyCfgHelper ?Cm;
        private PresetsCfgHelper? Pcm;
        public ImportKeyCfgWindow(string ?dev_id, int profile_Id, int key_id)
        {
            InitializeComponent();
            DevId = dev_id;
            ProfileId = profile_Id;
            KeyId = key_id;
            Cm = new MyCfgHelper();

            List<Cfg> cfgs = Cm.GetCfgs();
            List<CfgItem> MyCfgList = new List<CfgItem>();
            foreach (var cfg in cfgs)
            {

                // Rows are added in the order GetCfgs returns, which keeps list positions aligned
                // with the indexes CopyTo and Export expect.
                MyCfgList.Add(new CfgItem { Title = cfg.Title, ImageData = cfg.IconBitmap });
            }
            ui_key_cfg_list.ItemsSource = MyCfgList;

            // get presets cfgs
            UpdatePresetsCfgListView();
  
        }

        private BitmapImage LoadImage(string filename)
        {
            return new BitmapImage(new Uri("pack://application:,,,/" + filename));
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("import for " + DevId + "." + ProfileId.ToString() + "." + KeyId.ToString() + " my="+ this.SelectedCfgIdx.ToString() + " preset=" + SelectedPresetsCfgIdx.ToString());

            // The user's own list is checked first. The preset index is only used when no own
            // configuration is selected. With neither selected nothing is copied, but the window
            // still closes.
            if (SelectedCfgIdx >= 0)
            {
                Cm.CopyTo(DevId, ProfileId, KeyId, SelectedCfgIdx);
            }
            else
            {
                if (SelectedPresetsCfgIdx >= 0) Pcm.CopyTo(DevId, ProfileId, KeyId, SelectedPresetsCfgIdx);
            }

            this.Close();
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("export idx =" + SelectedCfgIdx.ToString());
            // Export only works on the user's own list. Picking a preset sets SelectedCfgIdx to
            // -1, so nothing is exported.
            if (SelectedCfgIdx >= 0) 
            {
                Cm.Export(SelectedCfgIdx);
            }
        }

        private void EnableImport()
        {
            // Import becomes available after the first selection. Nothing here disables it again.
            ui_import.IsEnabled = true;
        }

        private void Cfg_Selected(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Cfg_Selected " + this.ui_key_cfg_list.SelectedIndex.ToString());
            SelectedCfgIdx = ui_key_cfg_list.SelectedIndex;
            SelectedPresetsCfgIdx = -1;
            EnableImport();
        }

        private void Presets_Cfg_Selected(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Preset_Selected " + this.ui_presets_list.SelectedIndex.ToString());
            SelectedPresetsCfgIdx = ui_presets_list.SelectedIndex;
            SelectedCfgIdx = -1;
            EnableImport();
        }

        private void PresetManagement_Click(object sender, RoutedEventArgs e)
        {
            SetPresetsLibPath sp = new SetPresetsLibPath();
            // The list is rebuilt only when the dialog returns true. The rebuild reloads settings
            // from storage, so a newly set gallery path is read.
            if (sp.ShowDialog() == true)
            {
                UpdatePresetsCfgListView();
            }
        }

        void UpdatePresetsCfgListView()
        {
            Settings settings = new Settings();
            settings.Load();

            string? PresetsGalleryPath = settings.PresetsGalleryPath;
            // With no gallery path, Pcm and the preset list keep whatever they held before.
            if (PresetsGalleryPath != null)
            {
                Pcm = new PresetsCfgHelper(PresetsGalleryPath);

                List<Cfg> PresetsCfgs = Pcm.GetCfgs();
                List<CfgItem> PresetsCfgList = new List<CfgItem>();
                foreach (var cfg in PresetsCfgs)
                {

                    PresetsCfgList.Add(new CfgItem { Title = cfg.Title, ImageData = cfg.IconBitmap });
                }
                ui_presets_list.ItemsSource = PresetsCfgList;
            }
        }
    }
}
