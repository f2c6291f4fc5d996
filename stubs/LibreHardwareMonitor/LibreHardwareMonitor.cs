// Stand-in for LibreHardwareMonitor.Hardware, the sensor library that PcInfo reads, which no
// registry here serves. It holds only the members PcInfo calls. It reads no sensors: Hardware stays
// empty, so PcInfo sends its reset values.
using System.Collections.Generic;

namespace LibreHardwareMonitor.Hardware
{
    /// <summary>
    /// Imitates the sensor library's hardware model, whose Computer.Traverse hands each entry of
    /// Hardware to the visitor's Accept.
    /// </summary>
    public enum HardwareType
    {
        Motherboard,
        SuperIO,
        Cpu,
        Memory,
        GpuNvidia,
        GpuAmd,
        GpuIntel,
        Storage,
        Network
    }

    public enum SensorType
    {
        Clock,
        Temperature,
        Load,
        Fan,
        Power,
        Data,
        SmallData,
        Throughput
    }

    public interface IParameter
    {
    }

    public interface ISensor
    {
        string Name { get; }
        float? Value { get; }
        SensorType SensorType { get; }
    }

    public interface IVisitor
    {
        void VisitComputer(IComputer computer);
        void VisitHardware(IHardware hardware);
        void VisitSensor(ISensor sensor);
        void VisitParameter(IParameter parameter);
    }

    public interface IHardware
    {
        string Name { get; }
        HardwareType HardwareType { get; }
        IHardware[] SubHardware { get; }
        ISensor[] Sensors { get; }
        void Update();
        void Accept(IVisitor visitor);
    }

    public interface IComputer
    {
        void Traverse(IVisitor visitor);
    }

    public class Computer : IComputer
    {
        public bool IsCpuEnabled { get; set; }
        public bool IsGpuEnabled { get; set; }
        public bool IsMemoryEnabled { get; set; }
        public bool IsMotherboardEnabled { get; set; }
        public bool IsControllerEnabled { get; set; }
        public bool IsNetworkEnabled { get; set; }
        public bool IsStorageEnabled { get; set; }
        public bool IsPsuEnabled { get; set; }
        public bool IsBatteryEnabled { get; set; }

        public IList<IHardware> Hardware { get; } = new List<IHardware>();

        /// <summary>
        /// This stub's Open adds nothing to Hardware and ignores the Is…Enabled flags, unlike the
        /// library, whose Open creates the enabled hardware.
        /// </summary>
        public void Open()
        {
        }

        public void Accept(IVisitor visitor)
        {
            visitor.VisitComputer(this);
        }

        public void Traverse(IVisitor visitor)
        {
            foreach (IHardware hardware in Hardware)
            {
                hardware.Accept(visitor);
            }
        }
    }
}
