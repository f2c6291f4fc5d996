/*
 * Holds one configuration entry made of a device id, a script file path and an icon path. At
 * construction it derives a display title from the script file and loads the icon image. The
 * constructor runs ParseTitle first and GenerateBitMapImage second. Both report problems through
 * trace output and leave Title as "" or IconBitmap as null rather than throwing.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;

namespace ObdaRia.Model
{
    public class Cfg
    {
        public string DevId;
        public string FileName;
        public string IconFileName;
        public BitmapImage IconBitmap;
        public string Title = "";
        public Cfg(string devId, string fileName, string iconFileName)
        {
            DevId = devId;
            FileName = fileName;
            IconFileName = iconFileName;
            ParseTitle();
            IconBitmap = GenerateBitMapImage();
        }

        public string GetFilePath()
        {
            return FileName;
        }

        /// <summary>
        /// Returns null if the icon file is missing or if loading throws, including when the path
        /// cannot be turned into a Uri.
        /// </summary>
        public BitmapImage GenerateBitMapImage()
        {
            if (System.IO.File.Exists(IconFileName))
            {
                try
                {
                    var imageSource = new BitmapImage();
                    imageSource.BeginInit();
                    imageSource.CacheOption = BitmapCacheOption.None;
                    imageSource.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
                    // OnLoad replaces the None set above, so the whole image is read at EndInit.
                    // IgnoreImageCache makes a changed file at the same path load afresh.
                    imageSource.CacheOption = BitmapCacheOption.OnLoad;
                    imageSource.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    imageSource.UriSource = new Uri(IconFileName);
                    imageSource.EndInit();
                    return imageSource;
                }
                catch { return null; }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("icon文件不存在：" + IconFileName);
                return null;
            }
               
        }

        //解析alias
        public bool ParseTitle()
        {
            if (!System.IO.File.Exists(GetFilePath()))
            {
                System.Diagnostics.Trace.WriteLine(GetFilePath() + " not exists!");
                return false;
            }

            string[] actionScript = null;

            try
            {
                actionScript = System.IO.File.ReadAllLines(GetFilePath());
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("import file failed : " + GetFilePath());
                return false;
            }

            foreach (string item in actionScript)
            {
                // Lines longer than six characters that start with "ACT " are action headers and
                // are skipped; every other line is searched.
                if (item.Length <= 6 || !item.Substring(0, 4).Contains("ACT "))
                {
                    if (item.Contains("Alias"))
                    {
                        int pos = item.IndexOf("Alias=");
                        if (pos != -1)
                        {
                            // Takes everything after "Alias=", and the first match wins, so
                            // "Alias=Home" gives Title "Home".
                            Title = item.Substring(pos + 6);
                            return true;
                        }
                    }
                }

            }

            return false;
        }

    }
}
