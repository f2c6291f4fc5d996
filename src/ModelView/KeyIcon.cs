/*
 * Handles the PNG icon for one key of one profile on one device, in two places. One copy is local,
 * under the program folder in app_icons\<device id>. The other is on the device volume, under
 * app_icons. Both copies use the same file name, built from the profile and key ids. CopyToApp
 * brings a chosen image into the local store, CopyToDevice pushes that local file to the device
 * when space allows, and Delete removes both copies. File errors are caught and logged rather than
 * thrown.
 */
using ObdaRia.Comunication;
using ObdaRia.Communication;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Cache;
using System.Windows.Media.Imaging;

namespace ObdaRia.ModelView
{
    public class KeyIcon
    {
        private int ProfileId;
        private int KeyId;
        private string? DevId;

        public KeyIcon(int profileId, int keyId, string? dev_id) 
        { 
            ProfileId = profileId;
            KeyId= keyId;
            DevId = dev_id;

            
        }

        public string GetFileName()
        {
            // Profile 2, key 7 gives "profile_2_key_7.png". The device id is not part of the name;
            // locally it is the folder that separates devices.
            return "profile_" + ProfileId.ToString() + "_key_" + KeyId.ToString() + ".png";
        }
        
        /// <summary>
        /// This creates app_icons and the device's subfolder as a side effect, which is why other
        /// methods call it without using the result. A null DevId adds nothing to the path, so the
        /// folder becomes app_icons itself.
        /// </summary>
        public string GetFileDirectory()
        {
            string executableDir = PcInfo.GetExecutableDir();

            string dirForDevice =  executableDir + @"\app_icons";
            if (!Directory.Exists(dirForDevice))
            {
                Directory.CreateDirectory(dirForDevice);
                Trace.WriteLine("create " + dirForDevice);
            }

            dirForDevice = dirForDevice + @"\" + DevId;
            if (!Directory.Exists(dirForDevice))
            {
                Directory.CreateDirectory(dirForDevice);
                Trace.WriteLine("create " + dirForDevice);
            }

            return executableDir + @"\app_icons\" + DevId;
        }

        public string GetFilePath() 
        { 
            return GetFileDirectory()+ @"\" + GetFileName();
        }

        public bool FileExists()
        {
            return File.Exists(GetFilePath());
        }

        public BitmapImage? GetBitMapImage()
        {
            if(FileExists())
            {
                try 
                {
                    BitmapImage image = new BitmapImage();


                    image.BeginInit();
                    // This is replaced two lines below, so OnLoad is the cache option that
                    // applies.
                    image.CacheOption = BitmapCacheOption.None;
                    image.UriCachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
                    // OnLoad reads the whole file during EndInit. Together with IgnoreImageCache
                    // and the cache bypass, a replaced icon is read again instead of served from a
                    // cache.
                    image.CacheOption = BitmapCacheOption.OnLoad;

                    image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    image.UriSource = new Uri(GetFilePath());
                    image.EndInit();
                    return image;

                }
                catch 
                { 
                    // An unreadable or undecodable file gives null, the same as a missing one.
                    return null;
                }
            }
            else 
            { 
                return null;
            }
        }

        public long GetFileSize()
        {
            string IconFilePath = GetFilePath();
            if (!File.Exists(IconFilePath))
            {
                Trace.WriteLine("File [" + IconFilePath + "] NOT exist! ");
                // A missing icon counts as size 0, so CopyToDevice's space check passes and
                // File.Copy then fails inside its catch.
                return 0;
            }
            long size = new FileInfo(IconFilePath).Length;
            Trace.WriteLine("File [" + IconFilePath + "] length = " + size.ToString());
            return size;
        }

        public void CopyToDevice(Device dev)
        {
            string? volName = dev.GetDevicePath();
            // The icon is copied only when the device reports a volume path and strictly more free
            // space than the icon's size. The volume path is used directly as a prefix: "E:\"
            // gives "E:\app_icons\profile_2_key_7.png".
            if(volName != null && dev.GetAvailableSpace() > GetFileSize()) 
            {
                string devicePath = volName + @"app_icons\" + GetFileName();

                Trace.WriteLine("devicePath = " + devicePath);
                DevicePort.WriteLog("devicePath = " + devicePath);
                try
                {
                    if (File.Exists(devicePath))
                    {
                        // File.Copy without overwrite throws if the target exists, so the old file
                        // is removed first.
                        File.Delete(devicePath);
                    }
                    File.Copy(GetFilePath(), devicePath);
                }
                catch (Exception ex) { Trace.WriteLine(ex); DevicePort.WriteLog("CopyToDevice exception : " + ex.ToString()); }
            }
            else
            {
                DevicePort.WriteLog("Did not copy to dev : volName = " + volName + " avail = " + dev.GetAvailableSpace().ToString());
            }
        }

        public void DeleteFromDevice(Device dev)
        {
            string? volName = dev?.GetDevicePath();
            // With no device or volume path there is nothing to delete: the path would be relative,
            // and a file beside the program would go instead.
            if (string.IsNullOrEmpty(volName))
            {
                return;
            }
            string devicePath = volName + @"app_icons\" + GetFileName();

            Trace.WriteLine("devicePath = " + devicePath);
            try
            {

                if (File.Exists(devicePath))
                {
                    File.Delete(devicePath);
                }

            }
            catch (Exception ex) 
            { 
                Trace.WriteLine (ex);

            }
        }

        public void CopyToApp(string FullPathOfIconFile)
        {
            // Called only to make sure the local folder exists before copying.
            GetFileDirectory();
            try
            {
                if (File.Exists(GetFilePath()))
                {
                    File.Delete(GetFilePath());
                }
                // If the source cannot be copied, the exception is logged. By then any previous
                // icon has already been deleted.
                File.Copy(FullPathOfIconFile, GetFilePath());
            }
            catch (Exception ex) { DevicePort.WriteLog(ex.ToString()); }
        }

        public void DeleteFromApp()
        {
            GetFileDirectory();
            try
            {

                if (File.Exists(GetFilePath()))
                {
                    File.Delete(GetFilePath());
                }

            }
            catch (Exception ex) { Trace.WriteLine(ex); }
        }

        public void Delete(Device dev)
        {
            // The local copy goes first. With a null device, DeleteFromDevice returns early and
            // only the local copy is removed.
            DeleteFromApp();
            DeleteFromDevice(dev);       
        }


    }
}
