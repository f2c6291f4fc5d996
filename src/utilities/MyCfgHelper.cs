using Microsoft.Win32;
using ObdaRia.Communication;
using ObdaRia.Comunication;
using ObdaRia.Model;
using ObdaRia.ModelView;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace ObdaRia.utilities
{
    /// <summary>
    /// The user's own key configs: every &lt;exe dir&gt;\configs\&lt;device id&gt;\*.txt, each with
    /// its icon &lt;exe dir&gt;\app_icons\&lt;device id&gt;\&lt;same name&gt;.png.
    /// </summary>
    public class MyCfgHelper
    {
        private readonly List<Cfg> Cfgs = new List<Cfg>();

        public MyCfgHelper()
        {
            string executableDir = PcInfo.GetExecutableDir();
            string configsDir = executableDir + @"\configs";
            if (Directory.Exists(configsDir))
            {
                foreach (string devDir in Directory.GetDirectories(configsDir))
                {
                    string devId = Path.GetFileName(devDir);
                    AddCfgs(devId, devDir, executableDir + @"\app_icons\" + devId);
                }
            }
        }

        /// <summary>
        /// The *.txt configs of one folder, each with the .png of the same name beside it; a missing
        /// or empty path lists nothing.
        /// </summary>
        protected MyCfgHelper(string? path)
        {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                AddCfgs("", path, path);
            }
        }

        private void AddCfgs(string devId, string cfgDir, string iconDir)
        {
            foreach (string file in Directory.GetFiles(cfgDir, "*.txt"))
            {
                string icon = iconDir + @"\" + Path.GetFileNameWithoutExtension(file) + ".png";
                Cfgs.Add(new Cfg(devId, file, icon));
            }
        }

        public List<Cfg> GetCfgs()
        {
            return Cfgs;
        }

        /// <summary>
        /// Copies config idx into the key's config file and its icon to the key's icon.
        /// </summary>
        public void CopyTo(string devId, int profileId, int keyId, int idx)
        {
            Cfg cfg = Cfgs[idx];
            string keyCfgFile = KeyCfg.GetConfigFilePath(devId, profileId, keyId);
            // A key's own config is already in place, and KeyIcon.CopyToApp would delete its icon
            // before copying it onto itself.
            if (string.Equals(Path.GetFullPath(cfg.FileName), Path.GetFullPath(keyCfgFile), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            try
            {
                File.Copy(cfg.FileName, keyCfgFile, true);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
            if (File.Exists(cfg.IconFileName))
            {
                new KeyIcon(profileId, keyId, devId).CopyToApp(cfg.IconFileName);
            }
        }

        /// <summary>
        /// Copies config idx and its icon into a folder the user picks, which can then serve as a
        /// presets gallery.
        /// </summary>
        public void Export(int idx)
        {
            Cfg cfg = Cfgs[idx];
            var folderDialog = new OpenFolderDialog();
            if (folderDialog.ShowDialog() != true)
            {
                return;
            }
            try
            {
                File.Copy(cfg.FileName, Path.Combine(folderDialog.FolderName, Path.GetFileName(cfg.FileName)), true);
                if (File.Exists(cfg.IconFileName))
                {
                    File.Copy(cfg.IconFileName, Path.Combine(folderDialog.FolderName, Path.GetFileName(cfg.IconFileName)), true);
                }
            }
            catch (Exception e)
            {
                DevicePort.WriteLog("export exception : " + e.ToString());
            }
        }
    }
}
