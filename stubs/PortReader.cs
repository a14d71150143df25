// Stand-in helper, not the makers' code: reads one serial port on a background thread and hands
// the bytes of each read to a callback. Serves the AxCommMonitorX11 and hhdspmcLib stand-ins.
using System;
using System.IO.Ports;
using System.Threading;

namespace Stubs
{
    public class PortReader
    {
        private readonly SerialPort port;
        private readonly Thread thread;
        private volatile bool running = true;

        /// <summary>Opens the port (throws when it can't) and starts reading it.</summary>
        public PortReader(string portName, Action<byte[]> onRead)
        {
            port = new SerialPort(portName);
            port.ReadTimeout = 100;
            port.Open();
            thread = new Thread(() => ReadLoop(onRead));
            thread.IsBackground = true;
            thread.Start();
        }

        private void ReadLoop(Action<byte[]> onRead)
        {
            byte[] buffer = new byte[1024];
            while (running)
            {
                int count;
                try
                {
                    count = port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    return;
                }
                byte[] data = new byte[count];
                Array.Copy(buffer, data, count);
                onRead(data);
            }
        }

        /// <summary>Ends the reading and closes the port.</summary>
        public void Stop()
        {
            running = false;
            thread.Join();
            port.Close();
        }
    }
}
