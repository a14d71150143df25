// Stand-in for hhdspmcLib, a Windows serial port monitoring COM library that can't be had here.
// It opens the monitored port itself and reports each read as a write seen on that port.
using System;
using System.IO.Ports;
using System.Linq;
using Stubs;

namespace hhdspmcLib
{
    public delegate void OnWriteHandler(DateTime time, Array data);

    public class Device
    {
        public string Port { get; internal set; }
    }

    public class SerialMonitor
    {
        /// <summary>One device for each port the machine lists.</summary>
        public Device[] Devices
        {
            get { return SerialPort.GetPortNames().Select(name => new Device { Port = name }).ToArray(); }
        }
    }

    public class Monitoring
    {
        private PortReader reader;

        public event OnWriteHandler OnWrite;

        public void Connect(Device device)
        {
            reader = new PortReader(device.Port, data =>
            {
                OnWriteHandler handler = OnWrite;
                if (handler != null)
                {
                    handler(DateTime.Now, data);
                }
            });
        }

        public void Disconnect()
        {
            if (reader != null)
            {
                reader.Stop();
                reader = null;
            }
        }
    }
}
