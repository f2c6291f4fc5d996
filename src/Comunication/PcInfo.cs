/*
 * Samples hardware sensors through LibreHardwareMonitor, folds selected readings into one shared
 * PcStatus snapshot, and writes it to a serial port as length-prefixed JSON. The constructor reads
 * the refresh seconds from Settings, stores them as the send interval, starts a DispatcherTimer
 * (unless the value is 0) and then opens the Computer. Each tick runs GetMonitorData, which resets
 * and refills pcStatus under a lock on that object and then raises _data_ready. SendIfNeed uses
 * NeedSend's stopwatch to decide when to send, waits for fresh data, and Send frames the JSON
 * behind "pcs" and a two-byte length. With a refresh of 0, no sampling runs and only a time-only
 * message goes out, on the first call.
 */
using ObdaRia.Communication;
using ObdaRia.ModelView;
using LibreHardwareMonitor.Hardware;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Windows.Threading;
using static ObdaRia.Comunication.PcInfo;

namespace ObdaRia.Comunication
{
    /// <summary>
    /// Owns the sensor Computer, the snapshot, the sampling timer and the send clock; one instance
    /// keeps all of this state between ticks and sends.
    /// </summary>
    public class PcInfo
    {
        /// <summary>
        /// Lets NeedSend report true on its very first call, whatever the interval, and starts the
        /// stopwatch at that moment.
        /// </summary>
        private bool FirstCall = true;
        /// <summary>
        /// Written by the timer tick and read by the JSON builder; both lock on this object, so it
        /// must not be replaced.
        /// </summary>
        private PcStatus pcStatus = new PcStatus();
        private PcStatusOnlyTime pcTime = new PcStatusOnlyTime();
        /// <summary>
        /// Every sensor group is enabled, but DoGetMonitorData reads only some hardware types. The
        /// constructor opens it, and the visitor refreshes it on each pass.
        /// </summary>
        private Computer computer = new Computer
        {
            IsCpuEnabled = true,
            IsGpuEnabled = true,
            IsMemoryEnabled = true,
            IsMotherboardEnabled = true,
            IsControllerEnabled = true,
            IsNetworkEnabled = true,
            IsStorageEnabled = true,
            IsPsuEnabled = true,
            IsBatteryEnabled = true
        };
        /// <summary>
        /// Refreshes hardware values when the Computer accepts it; it reads nothing itself.
        /// </summary>
        private UpdateVisitor visitor = new PcInfo.UpdateVisitor();
        /// <summary>
        /// Measures time since the last send; NeedSend starts and restarts it.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Replaced by the constructor with the configured value. 0 means time-only messages and no
        /// periodic sends.
        /// </summary>
        private int FreqInSec = 5 ;
        /// <summary>
        /// The default constructor binds the timer to the Dispatcher of the thread that builds
        /// PcInfo, so ticks run on that thread. SendIfNeed reads IsEnabled to learn whether
        /// sampling is active.
        /// </summary>
        private DispatcherTimer _dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Set after a full sampling pass and cleared after each send, so every send after the
        /// first waits for a newer pass.
        /// </summary>
        bool _data_ready = false;
        /// <summary>
        /// Resolved against the executable's directory by WriteLog and RemoveLog.
        /// </summary>
        const string _log_file_name = "Pc.txt";


        /// <summary>
        /// Refreshes all hardware, then writes readings into pcStatus; it expects pcStatus to have
        /// been reset first. A zero reading mostly skips the sensor (continue), so an earlier
        /// non-zero value from the same pass is kept. With several devices of a type, such as
        /// drives or network adapters, the last non-zero match wins. cpu.temp keeps the highest
        /// value seen across the motherboard and CPU sensors.
        /// </summary>
        public void DoGetMonitorData(bool WriteToLogFile)
        {
            // Accept leads to VisitComputer, which traverses and updates every hardware item and
            // its sub-hardware. Traverse then visits the hardware again with the same visitor.
            computer.Accept(visitor);
            computer.Traverse(visitor);
            foreach (IHardware hardware in computer.Hardware)
            {
                if(WriteToLogFile)
                WriteLog("Hardware: " + hardware.Name + " [" + hardware.HardwareType + "]  " + hardware.ToString());

                // Only Super I/O sub-hardware contributes values here; other sub-hardware is
                // walked only for logging.
                foreach (IHardware subhardware in hardware.SubHardware) {
                    if (WriteToLogFile)
                        WriteLog("\tSubhardware: " + subhardware.Name + "[" + subhardware.HardwareType + "] : " + subhardware.ToString());

                    foreach (ISensor sensor in subhardware.Sensors) {

                        if (WriteToLogFile)
                            WriteLog("\t\tSensor: {0}={1}  [{2}] {3}" + sensor.Name + "=" + sensor.Value + " [" + sensor.SensorType + "] " + sensor.ToString());
                        // Any Super I/O fan above 0 sets board.rpm, and any Super I/O temperature
                        // above 0 sets board.temp, the last one in sensor order winning. The
                        // top-level Motherboard case can overwrite board.rpm later in the same
                        // pass.
                        if (subhardware.HardwareType==HardwareType.SuperIO){
                            if (sensor.Name.Contains("Fan") && sensor.SensorType == SensorType.Fan && sensor.Value > 0)
                            {
                                pcStatus.board.rpm = sensor.Value;
                            }
                            else if (sensor.SensorType == SensorType.Temperature && sensor.Value > 0)
                            {
                                pcStatus.board.temp = sensor.Value;
                            }
                        }
                    }
                
                }
               
                // Top-level sensors are matched by hardware type, sensor type and substrings of
                // the sensor name, so a renamed sensor is silently ignored.
                foreach (ISensor sensor in hardware.Sensors)
                    {
                    if (WriteToLogFile)
                        WriteLog("\tSensor:" + sensor.Name + " value=" + sensor.Value + "\t type=" + sensor.SensorType);
                   
                        switch (hardware.HardwareType)
                        {
                        // Motherboard temperatures feed cpu.temp, not board.temp, and only when
                        // higher than the current value. Example: a motherboard reading of 45 and
                        // a CPU Package reading of 60 leave 60, in either order.
                        case HardwareType.Motherboard:
                            if (sensor.Name.Contains("Fan") && sensor.SensorType == SensorType.Fan && sensor.Value > 0)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.board.rpm = sensor.Value;
                            }
                            else if (sensor.Name.Contains("Temperature") && sensor.SensorType == SensorType.Temperature && sensor.Value > 0)
                            {
                                if (!(sensor.Value > pcStatus.cpu.temp))
                                    continue;
                                    if (WriteToLogFile)
                                        WriteLog("20 CPU 温度 " + sensor.Value.ToString()+ " 原来值 " + pcStatus.cpu.temp.ToString());
                                pcStatus.cpu.temp = sensor.Value;
                               
                                
                            }
                            break;
                        case HardwareType.Cpu:
                            // Total CPU load; a zero reading leaves the previous value, which
                            // after reset is also 0.
                            if (sensor.Name.Contains("Total") && sensor.SensorType == SensorType.Load)//负载
                            {
                                if (sensor.Value != 0)
                                    pcStatus.cpu.load = sensor.Value;

                                    if (WriteToLogFile)
                                        WriteLog("CPU load " + sensor.Value.ToString());
                            }

                            else if (sensor.Name.Contains("Package") && sensor.SensorType == SensorType.Power)//功率
                            {

                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.cpu.consume = sensor.Value;
                            }

                            else if (sensor.SensorType == SensorType.Temperature )
                            {
                                    if (WriteToLogFile)

                                        WriteLog("0 CPU 温度 " + sensor.Value.ToString() + " 原来值 " + pcStatus.cpu.temp.ToString());

                                    // Core Max feeds tempMax directly, even when it is below the
                                    // current value.
                                    if (sensor.Name.Contains("Core Max"))
                                {
                                    if(sensor.Value != 0)
                                       pcStatus.cpu.tempMax = sensor.Value;
                                        if (WriteToLogFile)
                                            WriteLog("CPU 最大温度 " + sensor.Value.ToString());
                                    }
                                 else if (sensor.Name.Contains("CPU Core"))
                                {

                                    // core1Temp keeps the highest "CPU Core" reading, and
                                    // GetJsonString later adds the distance to it. Names that also
                                    // contain "Cores" can raise cpu.temp as well.
                                    if (sensor.Value > pcStatus.cpu.core1Temp)
                                    { 
                                        pcStatus.cpu.core1Temp = sensor.Value;
                                    }
                                    if (sensor.Name.Contains("Cores"))
                                    {
                                            if (WriteToLogFile)
                                                WriteLog("30 发现Cores "+ sensor.Value.ToString() +" 原来值 " + pcStatus.cpu.temp.ToString() );

                                        if (sensor.Value > pcStatus.cpu.temp  )
                                    { 
                                                if (WriteToLogFile)
                                                    WriteLog("1 CPU 温度 " + sensor.Value.ToString() + " 原来值 " + pcStatus.cpu.temp.ToString());
                                                pcStatus.cpu.temp = sensor.Value;
                                            }
                                         else if (WriteToLogFile)
                                                WriteLog("1 CPU 温度 " + sensor.Value.ToString() + " 低于原来值 " + pcStatus.cpu.temp.ToString());

                                        }
                                    }
                                    else if(sensor.Name.Contains("Distance to TjMax"))
                                    {
                                        // Keeps the smallest distance seen, starting from the 60
                                        // set by reset. Example: readings of 40 and 35 leave 35;
                                        // if none is below 60, it stays 60.
                                        if(sensor.Value < pcStatus.cpu.core1DistanceToTjMax)
                                        pcStatus.cpu.core1DistanceToTjMax = sensor.Value;
                                    }
                                    else if (sensor.Name.Contains("CPU Package") )
                                    {if (!(sensor.Value > pcStatus.cpu.temp))
                                            continue;
                                        if (WriteToLogFile)
                                            WriteLog("2 CPU 温度 " + sensor.Value.ToString() + " 原来值 " + pcStatus.cpu.temp.ToString());
                                        pcStatus.cpu.temp = sensor.Value;
                                    }
                                    else if (sensor.Name.Contains("Core (Tctl/Tdie)") ||
                                        sensor.Name.Contains("Core (Tctl)") ||
                                        sensor.Name.Contains("Core (Tdie)"))
                                    {
                                        // Any of the three Tctl/Tdie name forms feeds the same
                                        // running maximum.
                                        if (!(sensor.Value > pcStatus.cpu.temp))
                                            continue;
                                        if (WriteToLogFile)
                                            WriteLog("3 CPU 温度 " + sensor.Value.ToString() + " 原来值 " + pcStatus.cpu.temp.ToString());
                                        pcStatus.cpu.temp = sensor.Value;
                                    }
                                    else
                                    {
                                        if (WriteToLogFile)

                                            WriteLog("Does Not Match!");
                                    }

                                
                            }
                            break;
                        // Intel GPU load and power are divided by 1000 before storing; a reading
                        // of 1500 becomes 1.5.
                        case HardwareType.GpuIntel:
                            if (sensor.SensorType == SensorType.Load)
                            {

                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.gpu.load = sensor.Value / 1000;
                            }
                            else if (sensor.SensorType == SensorType.Power)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.gpu.consume = sensor.Value / 1000;
                            }
                            else if (sensor.SensorType == SensorType.Temperature)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.gpu.temp = sensor.Value;
                            }
                            else if (sensor.Name.Contains("Shared Memory Total") && sensor.SensorType == SensorType.SmallData)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.gpu.memTotal = sensor.Value;
                            }
                            else if (sensor.Name.Contains("Shared Memory Used") && sensor.SensorType == SensorType.SmallData)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.gpu.memUsed = sensor.Value;
                            }
                            break;
                        // NVIDIA and AMD GPUs share one case through the stacked labels.
                        case HardwareType.GpuNvidia:
                        case HardwareType.GpuAmd:
                            if (sensor.Name.Contains("GPU Fan") && sensor.SensorType == SensorType.Fan)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.gpu.rpm = sensor.Value;
                            }
                            else if (sensor.Name.Contains("GPU Package") && sensor.SensorType == SensorType.Power)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.gpu.consume = sensor.Value;
                            }
                            else if (sensor.Name.Contains("GPU Core") && sensor.SensorType == SensorType.Temperature)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.gpu.temp = sensor.Value;
                            }
                            else if (sensor.Name.Contains("GPU Hot Spot") && sensor.SensorType == SensorType.Temperature)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.gpu.tempMax = sensor.Value;
                            }
                            else if (sensor.Name.Contains("GPU Memory Total") && sensor.SensorType == SensorType.SmallData)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.gpu.memTotal = sensor.Value;
                            }
                            else if (sensor.Name.Contains("GPU Memory Used") && sensor.SensorType == SensorType.SmallData)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.gpu.memUsed = sensor.Value;
                            }
                            else if (sensor.Name.Contains("Dedicated Memory Used") && sensor.SensorType == SensorType.SmallData)
                        {
                                if (sensor.Value != 0)
                                    pcStatus.gpu.memUsed = sensor.Value;

                                    if (WriteToLogFile)
                                        WriteLog("GPU 已使用内存"+sensor.Value.ToString());
                        }
                            else if (sensor.Name.Contains("GPU Core") && sensor.SensorType == SensorType.Load)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.gpu.load = sensor.Value;
                            }
                            else if (sensor.Name.Contains("GPU Core") && sensor.SensorType == SensorType.Clock)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.gpu.freq = sensor.Value;
                            }
                            break;
                        // Each drive is its own hardware item, so these fields end up holding the
                        // last drive in enumeration order that reported a non-zero value.
                        case HardwareType.Storage:
                            if (sensor.Name.Contains("Temperature") && sensor.SensorType == SensorType.Temperature)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.storage.temp = sensor.Value;
                            }
                            else if (sensor.Name.Contains("Read Rate") && sensor.SensorType == SensorType.Throughput)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.storage.read = sensor.Value;
                            }
                            else if (sensor.Name.Contains("Write Rate") && sensor.SensorType == SensorType.Throughput)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.storage.write = sensor.Value;
                            }
                            else if (sensor.Name.Contains("Used Space") && sensor.SensorType == SensorType.Load)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.storage.percent = sensor.Value;
                            }
                            break;
                        // Memory names are matched exactly with Equals rather than Contains.
                        case HardwareType.Memory:
                            if (sensor.Name.Equals("Memory Used") && sensor.SensorType == SensorType.Data)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.memory.used = sensor.Value;
                            }
                            else if (sensor.Name.Equals("Memory Available") && sensor.SensorType == SensorType.Data)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.memory.avail = sensor.Value;
                            }
                            else if (sensor.Name.Equals("Memory") && sensor.SensorType == SensorType.Load)
                            {
                                if (sensor.Value == 0)
                                    continue;
                                pcStatus.memory.percent = sensor.Value;
                            }
                            break;
                        // Speeds are divided by 1024; a reading of 2048 is stored as 2. The
                        // continue after storing skips the upload check for that sensor.
                        case HardwareType.Network:
                            if (sensor.Name.Contains("Download Speed") && sensor.SensorType == SensorType.Throughput)
                            {
                                if (sensor.Value > 0)
                                {
                                     
                                    if (sensor.Value == 0)
                                        continue;
                                    pcStatus.network.down = sensor.Value / 1024;
                                    continue;
                                }
                            }
                            // Reached only when the download branch did not store a value; the
                            // last adapter with non-zero upload wins.
                            if (sensor.Name.Contains("Upload Speed") && sensor.SensorType == SensorType.Throughput)
                            {
                                if (sensor.Value > 0)
                                {
                                   
                                    if (sensor.Value == 0)
                                        continue;
                                    pcStatus.network.up = sensor.Value / 1024;
                                    continue;
                                }
                            }
                            break;


                    }


                }
            }

        }
        /// <summary>
        /// Runs on each timer tick. _data_ready is set only after the whole pass, and the pass
        /// holds pcStatus, so the sender never serializes half-filled values.
        /// </summary>
        public void GetMonitorData()
        {
            lock (pcStatus)
            {
                // Resetting first means a sensor that vanished, or read zero this pass, reports 0
                // instead of last tick's value. It also gives the running maxima and minimum their
                // starting points.
                pcStatus.reset();
                DoGetMonitorData(false);
            }

            _data_ready = true;
        
        }
        /// <summary>
        /// Loads Settings on every call to get the time zone id, converts the local now into that
        /// zone and returns its Unix seconds. Only TimeZoneNotFoundException is caught: it is
        /// logged and 0 is returned, so the device receives time 0. Other exceptions reach the
        /// caller.
        /// </summary>
        private long GetUnixTime()
        {
            long unixTime = 0;
            DateTime now = DateTime.Now;
            Settings settings = new  Settings();
            settings.Load();

            try
            {
                unixTime = ((DateTimeOffset)TimeZoneInfo.ConvertTimeBySystemTimeZoneId(now, settings.TzId)).ToUnixTimeSeconds();
            }
            catch (TimeZoneNotFoundException)
            {
                DevicePort.WriteLog("TimeZoneNotFoundException : " + settings.TzId);
            }

            return unixTime;
        }
        /// <summary>
        /// Holding the lock keeps a tick from resetting the snapshot while it is completed and
        /// serialized.
        /// </summary>
        public string GetJsonString()
        {
            lock (pcStatus)
            {
                // Derived as core1Temp plus core1DistanceToTjMax and truncated to an int. Example:
                // 55 + 45 gives 100, and 55.4 + 44.3 gives 99. With no readings, it gives 0 + 60 =
                // 60. Both values are non-null because reset assigns them.
                pcStatus.cpu.tjMax = (int)(pcStatus.cpu.core1Temp + pcStatus.cpu.core1DistanceToTjMax).Value;
                // Seconds since system start, from the 64-bit millisecond counter, which does not
                // wrap as the int one does after about 24.9 days.
                pcStatus.board.tick = (int)(Environment.TickCount64/1000);
                // Reads Settings while the lock is held, so a slow settings load also delays the
                // next tick's pass.
                pcStatus.time = GetUnixTime();
                // Serializes the public properties plus the [JsonInclude] fields, using the member
                // names as written, such as "board" and "cpu".
                return JsonSerializer.Serialize(pcStatus);
            }
        }
        /// <summary>
        /// Used when the refresh is 0; it touches only pcTime, which the timer never writes, so it
        /// needs no lock.
        /// </summary>
        public string GetTimeOnlyJsonString()
        {
            pcTime.time = GetUnixTime();
            return JsonSerializer.Serialize(pcTime);
        }

        /// <summary>
        /// Frames the message as ASCII "pcs", then the JSON length as high byte and low byte, then
        /// the JSON text. Example: a length of 300 gives bytes 1 and 44.
        /// </summary>
        public void Send(SerialPort COMport)
        {
            // The payload is built before the port is checked, so a closed port still costs a full
            // serialization.
            string json = FreqInSec == 0 ? GetTimeOnlyJsonString() : GetJsonString();
            int length = json.Length;
            byte[] bytearray = new byte[2];
            bytearray[0] = (byte)(length / 256);
            bytearray[1] = (byte)(length % 256);

            // A null or closed port sends nothing and reports nothing, and SendIfNeed still clears
            // _data_ready afterwards.
            if (COMport != null && COMport.IsOpen)
            {
                try
                {
                    COMport.Write("pcs");
                    COMport.Write(bytearray, 0, 2);
                    COMport.Write(json);
                }
                catch (Exception e)
                {

                    // Write failures are logged and swallowed, so the caller cannot tell that the
                    // message was lost.
                    DevicePort.WriteLog("write pcs info exception : " + e.Message);
                }
            }
        }
        
        /// <summary>
        /// Example with FreqInSec 5: calls at 0 s, 3 s and 5.2 s return true, false and true, and
        /// the clock restarts at 5.2 s. With FreqInSec 0, only the first call returns true.
        /// </summary>
        public bool NeedSend()
        {

            if (FirstCall)
            {
                stopwatch.Start();
                FirstCall = false;
                return true;
            }
            else if (FreqInSec == 0)
            {
                return false;
            }
            else if (stopwatch.Elapsed.TotalSeconds > FreqInSec)
            {
                // The clock restarts when the decision is made, not when the send finishes, so
                // intervals do not include the wait or send time.
                stopwatch.Reset();
                stopwatch.Start();
                return true;
            }
            else
            { return false; }
        }

        /// <summary>
        /// Meant to be called repeatedly; it does work only when NeedSend approves.
        /// </summary>
        public void SendIfNeed(SerialPort COMport , DevicePort dp)
        {
            if (NeedSend())
            {
                // Polls every 200 ms until a timer tick has produced fresh data; with no sampling
                // timer (refresh 0 at start) none will, and it sends at once. It returns without
                // sending when the DevicePort has pending output. The interval clock was already
                // restarted, so that slot is skipped until the next interval.
                while (!_data_ready && _dispatcherTimer.IsEnabled)
                {
                    Thread.Sleep(200);
                    if (dp._hasSomethingToWrite)
                    {
                        Trace.WriteLine("-----!!deadlock!!------");
                        return;
                    }

                }

                // Sends even when the wait was skipped because no timer runs. In that case the
                // first snapshot may hold only default values.
                Send(COMport);

                // Cleared even when Send wrote nothing, so the next send waits for another tick.
                _data_ready = false;
            }

        }

        /// <summary>
        /// tick is filled only by GetJsonString, and reset leaves it unchanged.
        /// </summary>
        public class Motherboard
        {
            public float? temp { get; set; }
            public float? rpm { get; set; }
            public int tick { get; set; }

            public void reset()
            {
                temp = 0;
                rpm = 0;
            }
        }

        /// <summary>
        /// tjMax is recomputed on every serialization, so the zero written by reset never reaches
        /// the JSON.
        /// </summary>
        public class CPU
        {
            public float? temp { get; set; }
            public float? tempMax { get; set; }
            public float? load { get; set; }
            public float? consume { get; set; }
            public int tjMax { get; set; }
            public float? core1DistanceToTjMax { get; set; }
            public float? core1Temp { get; set; }


            public void reset()
            {
                temp = 0;
                tempMax = 0;
                load = 0;
                consume = 0;
                tjMax = 0;
                core1Temp = 0;

                // Acts as the starting upper bound for the minimum kept in DoGetMonitorData, and
                // enters the tjMax sum when no distance sensor reports.
                core1DistanceToTjMax = 60;
            }
        }
        /// <summary>
        /// Fields are shared between the Intel case and the NVIDIA/AMD case; reset clears all of
        /// them to 0.
        /// </summary>
        public class GPU
        {
            public float? temp { get; set; }
            public float? tempMax { get; set; }
            public float? load { get; set; }
            public float? consume { get; set; }
            public float? rpm { get; set; }
            public float? memUsed { get; set; }
            public float? memTotal { get; set; }
            public float? freq { get; set; }

            public void reset()
            {
                temp = 0;
                rpm = 0;
                memUsed = 0;
                memTotal = 0;
                tempMax = 0;
                load = 0;
                consume = 0;
                freq = 0;
            }
        }
        /// <summary>
        /// Holds the values of whichever drive wrote last during the pass.
        /// </summary>
        public class Storage
        {
            public float? temp { get; set; }
            public float? read { get; set; }
            public float? write { get; set; }
            public float? percent { get; set; }

            public void reset()
            {
                temp = 0;
                read = 0;
                write = 0;
                percent = 0;
            }
        }
        /// <summary>
        /// Values are stored as the sensors report them; only zero readings are filtered out.
        /// </summary>
        public class Memory
        {
            public float? used { get; set; }
            public float? avail { get; set; }
            public float? percent { get; set; }

            public void reset()
            {
                used = 0;
                avail = 0;
                percent = 0;
            }
        }
        /// <summary>
        /// Holds speeds already divided by 1024 in DoGetMonitorData.
        /// </summary>
        public class Network
        {
            public float? up { get; set; }
            public float? down { get; set; }

            public void reset()
            {
                up = 0;
                down = 0;
            }
        }

        /// <summary>
        /// Updates each hardware item it visits, then recurses into its sub-hardware. Sensor and
        /// parameter visits do nothing, because sensor values come from the hardware update.
        /// </summary>
        private class UpdateVisitor : IVisitor
        {
            public void VisitComputer(IComputer computer)
            {
                computer.Traverse(this);
            }
            public void VisitHardware(IHardware hardware)
            {
                hardware.Update();
                foreach (IHardware subHardware in hardware.SubHardware) subHardware.Accept(this);
            }
            public void VisitSensor(ISensor sensor) { }
            public void VisitParameter(IParameter parameter) { }
        }

        /// <summary>
        /// The nested objects and cmd are fields, and System.Text.Json skips public fields unless
        /// [JsonInclude] marks them. cmd holds the same fixed value as PcStatusOnlyTime, so both
        /// message kinds carry it.
        /// </summary>
        private class PcStatus
        {
            [JsonInclude]
            public long time { get; set; }

            [JsonInclude]
            public Motherboard board = new Motherboard();
            [JsonInclude]
            public CPU cpu = new CPU();
            [JsonInclude]
            public GPU gpu = new GPU();
            [JsonInclude]
            public Storage storage = new Storage();
            [JsonInclude]
            public Memory memory = new Memory();
            [JsonInclude]
            public Network network = new Network();
            [JsonInclude]
            public int cmd = 1230;

            /// <summary>
            /// Leaves cmd and board.tick untouched; time is set again by GetJsonString before each
            /// serialization.
            /// </summary>
            public void reset()
            {
                board.reset();
                cpu.reset();
                gpu.reset();
                storage.reset();
                memory.reset();
                network.reset();
                time = 0;
            }
        }
        /// <summary>
        /// The message sent when the refresh is 0: just the time and the same cmd value.
        /// </summary>
        private class PcStatusOnlyTime
        {
            [JsonInclude]
            public long time { get; set; }
            [JsonInclude]
            public int cmd = 1230;

            public void reset()
            {
                time = 0;
            }
        }

        /// <summary>
        /// Steps run in order: settings, send interval, timer, then Computer.Open. The first tick
        /// comes one interval later, after Open has been attempted.
        /// </summary>
        public PcInfo()
        {
            Settings settings = new Settings();
            settings.Load();
            int seconds = settings.GetPcinfoRefreshFreqInSec();
            SetSendFrequency(seconds);
            StartMonitorTimer(seconds);
            if (computer != null)
            {
                try
                {
                    computer.Open();
                }
                catch (Exception e)
                {
                    // A failed Open is only logged, and the instance is still constructed and
                    // used.
                    DevicePort.WriteLog("computer.Open() exception : " + e.ToString());
                }
            }
        }
        /// <summary>
        /// Changes only the send interval and payload choice. The sampling timer keeps the interval
        /// it was started with, and a later 0 does not stop it.
        /// </summary>
        public void SetSendFrequency( int Seconds )
        {
            FreqInSec = Seconds;
        }

        /// <summary>
        /// For 0, the timer is never started, so IsEnabled stays false and SendIfNeed does not
        /// wait. Larger values split into minutes and seconds; 90 becomes 1 minute 30 seconds.
        /// </summary>
        private void StartMonitorTimer(int sec)
        {
            if (sec == 0)
            {
                return;
            }

            // The handler is attached once, since the constructor calls this once per instance.
            _dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            if (sec < 60 )
                _dispatcherTimer.Interval = new TimeSpan(0, 0, sec);
            else
                _dispatcherTimer.Interval = new TimeSpan(0, sec / 60, sec % 60);
            _dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            GetMonitorData();
        }

        /// <summary>
        /// Cuts the assembly location at its last backslash. A location without a backslash makes
        /// LastIndexOf return -1, and Substring then throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetExecutableDir()
        {
            string executableLocation = Assembly.GetExecutingAssembly().Location;
            int end = executableLocation.LastIndexOf('\\');

            return executableLocation.Substring(0, end);
        }
        /// <summary>
        /// Opens, appends and closes the file on each call, which happens per sensor when logging
        /// is on. File errors propagate to the caller.
        /// </summary>
        public void  WriteLog(string content)
        {

            StreamWriter writer = File.AppendText(GetExecutableDir() + "\\" + _log_file_name);
            writer.WriteLine(content);
            writer.Close();
        }
        /// <summary>
        /// File.Delete raises no error when the file does not exist, but it does raise one when the
        /// directory is missing or the file is locked.
        /// </summary>
        public void RemoveLog()
        {
            File.Delete(GetExecutableDir() + "\\" + _log_file_name);
        }
    }
}
