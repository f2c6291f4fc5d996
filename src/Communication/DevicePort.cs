/*
 * Owns the serial link to one device and moves data over it on two background threads. Callers
 * hand a packet to Write, which parks it in a one-slot buffer that the writer thread sends and
 * clears. When nothing is pending and a device version is known, the writer lets PcInfo send over
 * the same port. The reader thread reopens the port when it is closed, reads one line at a time,
 * parses it with RspFromDevice and drives a handshake: opening the port queries the type, the type
 * reply queries the version, the version reply queries the id or loads key configs, and the id
 * reply starts authentication and loads key configs. The _connected, _stopped and
 * _hasSomethingToWrite flags are shared by both threads and by callers, and stop ends both loops.
 */
using ObdaRia.Comunication;
using ObdaRia.Model;
using ObdaRia.Properties;
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Window = System.Windows.Window;

namespace ObdaRia.Communication
{
    public class DevicePort
    {
        Device _device;

        Thread _tx_trd = null;
        Thread _rx_trd = null;
        bool _connected = false;
        SerialPort _port = null;
        bool _stopped = false;
        public bool _hasSomethingToWrite = false;

        PcInfo _pcinfo;

        /// <summary>
        /// Keeps the local flag and the device's Connected property in step. Going down resets
        /// Version to 0, which also stops the writer thread from offering the port to PcInfo. Going
        /// up starts the handshake with a device-type query.
        /// </summary>
        public void SetSerialConnectionStatus(bool connected)
        {
            _connected = connected;
            _device.Connected = connected;
            if(connected == false)
            {
                WriteLog("SetSerialConnectionStatus:false");
                _device.Version = 0;
                _device.Id = "";
            }
            else
            {
                _device.QuereDeviceType();
            }
        }

        bool _isChinese = true;
        /// <summary>
        /// Holds the single pending packet, which only matters while _hasSomethingToWrite is true.
        /// </summary>
        byte[] _contentToWrite = new byte[0];

        /// <summary>
        /// The port is created before the threads start. If the device has no Com name, _port stays
        /// null and the reader thread keeps failing to open it, sleeping between tries.
        /// </summary>
        public DevicePort(Device device, PcInfo pcinfo)
        {
            _device = device;
            _pcinfo = pcinfo;
            CreateSerialPort();
            _tx_trd = new Thread(WriteTask);
            _tx_trd.IsBackground = true;
            _tx_trd.Name = "tx";
            _tx_trd.Start();
            _rx_trd = new Thread(ReadTask);
            _rx_trd.IsBackground = true;
            _rx_trd.Start();
        }

        readonly object _writeLock = new object();

        /// <summary>
        /// Blocks the caller, polling every 200 ms, until the previous packet has been taken by the
        /// writer thread, or the link is down or stopped, when nothing will take it. Callers take
        /// turns, so no packet overwrites another.
        /// </summary>
        public void Write(byte[] content)
        {
            lock (_writeLock)
            {
                while (_hasSomethingToWrite == true && _connected && !_stopped)
                {
                    Thread.Sleep(200);
                }
                _contentToWrite = content;
                _hasSomethingToWrite = true;
            }
        }

        /// <summary>
        /// Returns true if the port is already open or opens now. A failed open marks the link down
        /// and shows a message box only when hintOrNot is true; the reader thread passes false, so
        /// its retries stay silent. A successful open marks the link up, which sends the first
        /// handshake query from the calling thread.
        /// </summary>
        bool OpenSerialPort(bool hintOrNot)
        {
            if (_port == null)
            {
                Trace.WriteLine(System.Environment.CurrentManagedThreadId + " - 串口还未创建！");
                return false;
            }

            if (_port.IsOpen)
            {
                return true;
            }
            else
            {
                try
                {
                    _port.Open();
                }
                catch
                {
                    if (hintOrNot)
                    {
                        MessageBox.Show(Resource.SerialPortFail + _port.PortName + Resource.SerialPortFailHint);
                    }
                    SetSerialConnectionStatus(false);
                    _port.Close();
                    Trace.WriteLine(System.Environment.CurrentManagedThreadId + " - 串口连接失败:" + _port.PortName);
                    WriteLog(System.Environment.CurrentManagedThreadId + " - 串口连接失败:" + _port.PortName);
                    return false;
                }
                SetSerialConnectionStatus(true);
                Trace.WriteLine(System.Environment.CurrentManagedThreadId + " - 串口连接成功:" + _port.PortName);
                WriteLog(System.Environment.CurrentManagedThreadId + " - 串口连接成功:" + _port.PortName);
                return true;
            }
        }

        /// <summary>
        /// Polls every 50 ms while the port is open and every second otherwise. The flag is cleared
        /// after each send attempt whether it succeeded or threw, so a failed packet is not retried
        /// and a waiting Write can proceed.
        /// </summary>
        void WriteTask()
        {
            while (_stopped == false)
            {
                if (_connected && _port != null && _port.IsOpen)
                {
                    if (_hasSomethingToWrite == true)
                    {
                        try
                        {
                            _port.Write(_contentToWrite, 0, _contentToWrite.Length);
                            System.Diagnostics.Trace.WriteLine("DEV << " + Encoding.UTF8.GetString(_contentToWrite));
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("写串口失败:" + ex.ToString());
                            WriteLog("写串口失败:" + ex.ToString());
                        }
                        _hasSomethingToWrite = false;
                    }
                    else
                    {
                        // Version stays 0 until the device answers the version query, so PcInfo
                        // gets the port only after that step of the handshake.
                        if (_device.Version != 0)
                        {
                            _pcinfo.SendIfNeed(_port, this);
                        }
                    }

                    Thread.Sleep(50);
                }
                else
                {
                    Thread.Sleep(1000);
                }
            }
            WriteLog("write thread ended.");
        }

        /// <summary>
        /// Reconnects while the port is closed. Each pass waits 500 ms, tries a silent open, waits
        /// another 3 s if that fails, then takes the common 500 ms pause at the end of the loop.
        /// </summary>
        void ReadTask()
        {
            while (_stopped == false)
            {
                if (_connected && _port != null && _port.IsOpen)
                {
                    try
                    {
                        // ReadLine blocks until a full line arrives, decoded with the port's UTF-8
                        // encoding. Any exception here or in the handlers below, such as int.Parse
                        // failing on a version reply, is logged and only that line is dropped.
                        string line = _port.ReadLine();
                        int len = line.Length;
                        Trace.WriteLine("DEV >> " + line + " len=" + len);
                        RspFromDevice rsp = new RspFromDevice();
                        char packetType = rsp.Parse(line, out string content, out int profile_id, out int key_id);
                        switch (packetType)
                        {
                            case RspFromDevice.rsp_version:
                                _device.Version = int.Parse(content);
                                // Only 8-key devices below version 22 skip the id query and go
                                // straight to loading key configs; every other device type asks
                                // for its id first.
                                if (_device.Type[0] != Device.device_type_8_key || _device.Version >= 22)
                                {
                                    _device.QuereDeviceId();
                                }
                                else
                                {
                                    WriteLog("Did not queue device id ver = " + _device.Version);
                                    _device.GetAllKeyCfgs();
                                }
                                break;
                            case RspFromDevice.rsp_has_alias:
                                {
                                    // Alias and script replies carry no key ids, so they go to
                                    // whichever key the device model reports as active. If there
                                    // is no active key, the reply is discarded.
                                    KeyCfg aliasOwner = _device.GetActiveKey();
                                    aliasOwner?.OnGotAlias(content);
                                }
                                break;
                            case RspFromDevice.rsp_no_alias:
                                {
                                    KeyCfg aliasOwner = _device.GetActiveKey();
                                    aliasOwner?.OnGotAlias("");
                                }
                                break;
                            case RspFromDevice.rsp_has_script:
                                {
                                    // Script text spans several lines, so the rest of the input is
                                    // taken until the port stays quiet for 100 ms, and rejoined with
                                    // '\n'.
                                    string rest = "", more;
                                    do
                                    {
                                        Thread.Sleep(100);
                                        rest += more = _port.ReadExisting();
                                    } while (more.Length > 0);
                                    KeyCfg scriptOwner = _device.GetActiveKey();
                                    scriptOwner?.OnGotScript(content + "\n" + rest);
                                }
                                break;
                            // The id reply is the last handshake step: authentication is requested
                            // and all key configs are loaded.
                            case RspFromDevice.rsp_device_id:
                                _device.SetId(content);
                                _device.QuereAuthenticateDevice();
                                _device.GetAllKeyCfgs();
                                break;
                            case RspFromDevice.cmd_key_down_notification:
                                {
                                    KeyCfg key = _device.GetKey(profile_id, key_id);
                                    key?.OnDeviceKeyDown();
                                }
                                break;
                            case RspFromDevice.rsp_device_type:
                                _device.SetType(content);
                                _device.QuereVersion();
                                break;
                            case RspFromDevice.rsp_authenticate_device:
                                // A failed check shows an error box unless the device is a
                                // wireless dongle. MessageBox.Show blocks this reader thread until
                                // the box is dismissed.
                                if (_device.Authenticate(content) == false
                                    && _device.Type[0] != Device.device_type_wireless_dongle)
                                {
                                    MessageBox.Show(Resource.AuthFailedContent, Resource.AuthFailedCaption,
                                        MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Yes);
                                }
                                break;
                            // Other types are ignored here, including key-config replies and the
                            // '0' that Parse returns for lines it does not recognise.
                            default:
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        WriteLog("exception : " + e.Message);
                        Trace.WriteLine(System.Environment.CurrentManagedThreadId + " - 读串口失败:" + _port.PortName);
                        WriteLog(System.Environment.CurrentManagedThreadId + " - 读串口失败:" + _port.PortName);
                    }
                }
                else
                {
                    Thread.Sleep(500);
                    if (!OpenSerialPort(false))
                    {
                        Thread.Sleep(3000);
                    }
                }
                // This pause follows every pass, so the loop handles at most about two lines a
                // second.
                Thread.Sleep(500);
            }

        }

        /// <summary>
        /// Holds a COM port name and a PID string exactly as given.
        /// </summary>
        public class UsbPortInfo
        {
            public string Com;
            public string PID;

            public UsbPortInfo(string com, string pID)
            {
                Com = com;
                PID = pID;
            }
        }

        /// <summary>
        /// Appends one line to Log.txt, resolved against the current working directory, and opens
        /// and closes the file on every call. Any file error is only traced.
        /// </summary>
        public static void WriteLog(string content)
        {
            Trace.WriteLine("WriteLog : " + content);
            try
            {
                System.IO.StreamWriter sw = System.IO.File.AppendText("Log.txt");
                if (sw != null)
                {
                    sw.WriteLine(content);
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("WriteLog exception : " + e.ToString());
            }
        }

        public void CreateSerialPort()
        {
            if (_device.Com == null)
            {
                return;
            }

            // Runs at 460800 baud. The UTF-8 encoding governs how ReadLine and ReadExisting decode
            // text, while packets are written as raw bytes.
            _port = new SerialPort(_device.Com, 460800);
            _port.Encoding = Encoding.GetEncoding("UTF-8");
            Trace.WriteLine(System.Environment.CurrentManagedThreadId + " - Create Serial Port : " + _device.Com);
        }

        public string GetDevicePath()
        {
            return _device.GetDevicePath();
        }

        /// <summary>
        /// Closes the port first, then clears _connected and sets _stopped so both loops exit, and
        /// waits for both threads. The reader may take a few seconds to notice while it sleeps
        /// between reconnect tries. Exceptions from Join are swallowed.
        /// </summary>
        public void stop()
        {
            WriteLog("停止发送接收线程");
            _port?.Close();

            _connected = false;
            _stopped = true;

            try
            {
                _tx_trd?.Join();
                _rx_trd?.Join();
            }
            catch
            {

            }
        }
    }
}
