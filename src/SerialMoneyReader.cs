/*
 * Watches data written on one serial port, pulls the number that follows "DJ" out of each written
 * block read as ASCII, and raises an event carrying the port and that value. The caller must call
 * start, which picks the device, hooks the write handler and then connects, before it calls stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Welbeno;
using hhdspmcLib;
using System.Text.RegularExpressions;
namespace RecognizeMoney
{
    public class SerialMoneyReader
    {
        private Device device;
        private Monitoring monitoring;
        private SerialMonitor serialMonitor;
        private OnWriteSerialPortHandle onWriteSerialPort;
        public event OnWriteSerialPortHandle OnWriteSerialPortEvent
        {
            // This loop retries whenever another thread replaced the delegate between the read and
            // the compare-exchange.
            add
            {
                OnWriteSerialPortHandle handle = null;
                do
                {
                    handle = this.onWriteSerialPort;
                }
                while (Interlocked.CompareExchange<OnWriteSerialPortHandle>(ref this.onWriteSerialPort, (OnWriteSerialPortHandle)Delegate.Combine(handle, value), handle) != handle);
            }
            remove
            {
                OnWriteSerialPortHandle handle = null;
                do
                {
                    handle = this.onWriteSerialPort;
                }
                while (Interlocked.CompareExchange<OnWriteSerialPortHandle>(ref this.onWriteSerialPort, (OnWriteSerialPortHandle)Delegate.Remove(handle, value), handle) != handle);
            }
        }
        private void OnMonitorWrite(DateTime time, Array data)
        {
            List<byte> list = new List<byte>();
            foreach (byte current in data)
            {
                list.Add(current);
            }
            // The lookbehind takes the digits, commas and dots after "DJ", so "DJ12.50" gives
            // "12.50"; group "0" is that whole match.
            Match match = Regex.Match(Encoding.ASCII.GetString(list.ToArray()), @"(?<=DJ)[\d,.]+");
            // The local copy keeps a concurrent unsubscribe from clearing the handler between the
            // null check and the call.
            OnWriteSerialPortHandle handle = this.onWriteSerialPort;
            if (match.Length > 0 && handle != null)
            {
                handle(device.Port, match.Groups["0"].Value.ToDouble(0d));
            }
        }
        public void start(string portName)
        {
            this.serialMonitor = new SerialMonitor();
            // First throws if no listed device has that port name.
            this.device = this.serialMonitor.Devices.First(d => d.Port == portName);
            this.monitoring = new Monitoring();
            this.monitoring.OnWrite += this.OnMonitorWrite;
            this.monitoring.Connect(this.device);
        }
        public void stop()
        {
            this.monitoring.Disconnect();
        }
    }
}
