/*
 * Links two pseudo-terminals with socat so the code under test can use End as a serial port while
 * this class works the other end. The constructor starts socat, waits for both links and opens the
 * other end; Write and Read go through it; Dispose closes it, ends socat and deletes both links.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Xunit;

// The readers share GlobalStatic.Ins.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecognizeMoney.Tests
{
    /// <summary>
    /// A serial line made by socat: the code under test opens End, the test writes and reads the other end.
    /// </summary>
    sealed class SerialLine : IDisposable
    {
        static int count;
        readonly Process socat;
        readonly SerialPort other;

        public string End { get; }

        public SerialLine(string end = null)
        {
            // The process id and a shared counter keep names apart between processes and between
            // lines made in one run.
            string name = "/tmp/recognize-money-" + Process.GetCurrentProcess().Id + "-" + Interlocked.Increment(ref count);
            End = end ?? name + "-end";
            string otherName = name + "-other";
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + End + " pty,raw,echo=0,link=" + otherName) { UseShellExecute = false });
            // Polls at most 100 times, 50 ms apart (about 5 seconds), for both links; it never
            // throws, it just stops waiting.
            for (int i = 0; i < 100 && !(File.Exists(End) && File.Exists(otherName)); i++)
            {
                Thread.Sleep(50);
            }
            other = new SerialPort(otherName) { ReadTimeout = 5000 };
            other.Open();
        }

        public void Write(byte[] data)
        {
            other.Write(data, 0, data.Length);
        }

        public void Write(string text)
        {
            Write(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>Reads count bytes as UTF-8 text; throws TimeoutException when they don't come.</summary>
        public string Read(int count)
        {
            byte[] data = new byte[count];
            for (int read = 0; read < count;)
            {
                // Read can return fewer bytes than asked for, so this adds them up until count
                // arrive; each call may wait the 5000 ms ReadTimeout.
                read += other.Read(data, read, count - read);
            }
            return Encoding.UTF8.GetString(data);
        }

        public void Dispose()
        {
            string otherName = other.PortName;
            other.Close();
            socat.Kill();
            socat.WaitForExit();
            File.Delete(End);
            File.Delete(otherName);
        }
    }
}
