/*
 * Keeps the list of connected devices in step with USB plug and unplug events. A WMI watcher fires
 * on arrival and removal. Each event re-lists the COM ports whose PnP device id carries the
 * device's VID/PID, creates a Device for every new port and removes every Device whose port is
 * gone. The main window is told through the UI dispatcher. _devices is changed only under a lock
 * on itself, because events arrive on worker threads while the startup scan runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Threading;
using ObdaRia.Communication;

namespace ObdaRia.Comunication
{
    public class DevicesManager
    {
        /// <summary>
        /// These match the EventType values of Win32_DeviceChangeEvent: 2 is device arrival and 3
        /// is device removal.
        /// </summary>
        public enum EventType : int
        {
            Inserted = 2,
            Removed = 3
        }
        private ManagementEventWatcher _watcher;
        public PcInfo _pcinfo;
        public void StartToListenUsbEvent(PcInfo pcinfo)
        {
            _watcher = new ManagementEventWatcher();
            // Only arrival and removal events are delivered; other device-change kinds are
            // filtered out by WMI.
            var query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 or EventType = 3");
            _watcher.EventArrived += new EventArrivedEventHandler(watcher_EventArrived);
            _watcher.Query = query;
            // Set before the watcher starts, so a device made on its first event has it.
            _pcinfo = pcinfo;
            _watcher.Start();

            // Devices already plugged in before listening starts are picked up with an empty drive
            // name. Events come on worker threads meanwhile, so the list is changed under a lock.
            lock (_devices) CreateDeviceIfNeeded("");
        }

        /// <summary>
        /// Does nothing if listening was never started.
        /// </summary>
        public void StopListening()
        {
            _watcher?.Stop();
        }

        /// <summary>
        /// WMI raises this on a worker thread, so UI callbacks further down are posted through the
        /// dispatcher. Win32_DeviceChangeEvent names no drive, so the drive name is empty, as at
        /// start; authentication finds the volume later.
        /// </summary>
        private void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            string driveName = "";
            // WMI gives EventType as a numeric property, so it is converted before it is compared
            // with the enum.
            EventType eventType = (EventType)Convert.ToInt16(e.NewEvent.Properties["EventType"].Value);


            if (EventType.Inserted == eventType)
            {
                Trace.WriteLine("Insert " + driveName);
                onUsbInserted(driveName);
            }
            else if (EventType.Removed == eventType)
            {
                Trace.WriteLine("Remove " + driveName);
                onUsbRemoved(driveName);
            }
        }


        private void onUsbInserted(string driveName)
        {
            lock (_devices) CreateDeviceIfNeeded(driveName);
        }
        private void onUsbRemoved(string driveName)
        {
            lock (_devices) RemoveDeviceIfNeeded(driveName);
        }

        /// <summary>
        /// Runs on the UI thread, posted from CreateDeviceIfNeeded.
        /// </summary>
        public void onInserted(Device dev)
        {
            ((MainWindow)(App.Current.MainWindow)).onDeviceInserted(dev);
        }
        public void onRemoved(string comName)
        {
            ((MainWindow)(App.Current.MainWindow)).onDeviceRemoved(comName);
        }

        /// <summary>
        /// Returns null rather than an empty list when no port matches, so callers must check for
        /// null.
        /// </summary>
        public List<DevicePort.UsbPortInfo> GetUsbPorts()
        {
            bool akb_found = false;
            List<DevicePort.UsbPortInfo> akbPorts = new List<DevicePort.UsbPortInfo>();
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
            {
                using var ports = searcher.Get();
                int num_of_akb = 0;
                foreach (var port in ports)
                {
                    DevicePort.WriteLog(port.ToString());
                    var deviceId = port.GetPropertyValue("DeviceID").ToString();
                    // The VID/PID substring identifies this product's serial ports; other COM
                    // ports are ignored.
                    if (deviceId != null && deviceId.Contains("VID_303A&PID_0012"))
                    {
                        var name = port.GetPropertyValue("Caption").ToString();
                        var pid =  "PID_0012";
                        if (name != null)
                        {
                            // Takes the text after the last '(' and drops the closing ')'; for
                            // example "USB Serial Device (COM5)" gives "COM5".
                            var startIndex = name.LastIndexOf('(');
                            var com = name.Substring(startIndex + 1);
                            com = com.Remove(com.Length - 1);
                            akbPorts.Add(new DevicePort.UsbPortInfo(com, pid));
                            Trace.WriteLine(num_of_akb + " : " + com);
                            akb_found = true;
                            num_of_akb++;
                        }
                    }
                    // Each WMI object is disposed as soon as it has been read.
                    port.Dispose();
                }
            }
            if (!akb_found)
            {
                return null;
            }
            return akbPorts;
        }

        /// <summary>
        /// Matches by exact, case-sensitive COM name, so one port never gets two Device objects.
        /// </summary>
        private bool InDevicesList(string comName)
        {
            for (int i = 0; i < _devices.Count; i++)
            {
                if (_devices[i].Com.Equals(comName))
                {
                    Trace.WriteLine("Found " + comName + " in Devices List");
                    return true;
                }
            }
            return false;
        }

        private bool InTorrilorPortsList(string comName, List<DevicePort.UsbPortInfo> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Com.Equals(comName))
                {
                    Trace.WriteLine("Found " + comName + " in Torrilor List");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Callers must hold the lock on _devices. Every new device gets 8 keys and 5 profiles,
        /// with profile 1 and key 0 active.
        /// </summary>
        public void CreateDeviceIfNeeded(string driveName)
        {
            var akbPorts = GetUsbPorts();
            if (akbPorts != null)
            {
                DevicePort.WriteLog("num of TorriLorPorts : " + akbPorts.Count);
                for (int i = 0; i < akbPorts.Count; i++)
                {
                    if (!InDevicesList(akbPorts[i].Com))
                    {
                        Device dev = new Device(akbPorts[i].Com, 8, 5, driveName, _pcinfo);
                        dev.ActiveProfileId = 1;
                        dev.ActiveKeyId = 0;
                        DevicePort.WriteLog("create device : " + akbPorts[i].Com + " [" + driveName + "] - " + dev.GetHashCode());
                        _devices.Add(dev);

                        // The device is already in the list when the UI callback is queued, so a
                        // later event cannot create it again.
                        App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            onInserted(dev);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Any tracked device whose COM port is no longer listed is removed, even when as many
        /// ports as devices remain (one unplugged, another plugged in). If no ports remain at all,
        /// GetUsbPorts returns null and every device is removed.
        /// </summary>
        public void RemoveDeviceIfNeeded(string driveName)
        {
            var akbPorts = GetUsbPorts() ?? new List<DevicePort.UsbPortInfo>();
            if (akbPorts != null)
            {
                Trace.WriteLine("num of TorriLorPorts : " + akbPorts.Count);
                // Indexes are used instead of foreach because items are removed during the loop.
                for (int i = 0; i < _devices.Count; i++)
                {

                    Device dev = _devices[i];
                    if (!InTorrilorPortsList(dev.Com, akbPorts))
                    {
                        Trace.WriteLine("remove device : " + dev.Com + " [" + driveName + "]");
                        // The COM name is copied now, so the queued callback does not depend on
                        // the device object later.
                        var comName = dev.Com;
                        App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            onRemoved(comName);
                        }));
                        _devices.RemoveAt(i);
                        // After RemoveAt the next device moves into slot i. For example, with
                        // [COM3, COM4] and COM3 gone, i goes back to 0 so COM4 is still checked.
                        i--;
                        Trace.WriteLine("stop device : " + dev.Com + " [" + driveName + "]");
                        // The UI removal is only queued, so the port may be stopped before
                        // onRemoved runs.
                        dev.Stop();
                        Trace.WriteLine("stopped");
                    }
                }
            }
        }
        /// <summary>
        /// Used as the lock object as well. Only code holding that lock should change it.
        /// </summary>
        public List<Device> _devices = new List<Device>();
    }

}
