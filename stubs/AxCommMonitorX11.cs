// Stand-in for AxCommMonitorX11, the wrapper of a Windows ActiveX serial port monitor that can't be
// had here. It opens the monitored ports itself and reports each read as a write seen on that port.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Stubs;

namespace AxCommMonitorX11
{
    public delegate void ICommMonitorXEvents_OnMonitorEventHandler(object sender, ICommMonitorXEvents_OnMonitorEvent e);

    public class ICommMonitorXEvents_OnMonitorEvent
    {
        public int dwCtrlCode;
        public int dwSize;
        public object vtData;
        public string sPortName;
    }

    public class AxCCommMonitorX : Control, ISupportInitialize
    {
        /// <summary>Control code of a write seen on a monitored port.</summary>
        private const int WriteCode = 4;

        private readonly List<PortReader> readers = new List<PortReader>();

        public event ICommMonitorXEvents_OnMonitorEventHandler OnMonitor;

        public int LastError { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>Monitors each port of the ';'-separated list; true when at least one opened.</summary>
        public bool StartMonitor(string startWith, string ports, bool flag)
        {
            foreach (string portName in ports.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string name = portName;
                try
                {
                    readers.Add(new PortReader(name, data => Raise(name, data)));
                }
                catch (Exception)
                {
                }
            }
            LastError = readers.Count > 0 ? 0 : -1;
            return readers.Count > 0;
        }

        public void StopMonitor()
        {
            foreach (PortReader reader in readers)
            {
                reader.Stop();
            }
            readers.Clear();
        }

        private void Raise(string portName, byte[] data)
        {
            ICommMonitorXEvents_OnMonitorEventHandler handler = OnMonitor;
            if (handler != null)
            {
                handler(this, new ICommMonitorXEvents_OnMonitorEvent { dwCtrlCode = WriteCode, dwSize = data.Length, vtData = data, sPortName = portName });
            }
        }
    }
}
