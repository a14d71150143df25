/*
 * Tests SerialMoneyReader on a serial line whose end is named under /dev/ttyUSB, using the first
 * unused name from ttyUSB7 to ttyUSB96. The constructor subscribes and starts the reader on that
 * end, and Dispose stops it before the line is closed. Each raised port name and amount is queued
 * for a timed wait.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Xunit;

namespace RecognizeMoney.Tests
{
    public class SerialMoneyReaderTests : IDisposable
    {
        // A /dev/ttyUSB link, so that SerialPort.GetPortNames lists the line.
        readonly SerialLine line = new SerialLine(Enumerable.Range(7, 90).Select(n => "/dev/ttyUSB" + n).First(name => !File.Exists(name)));
        readonly SerialMoneyReader reader = new SerialMoneyReader();
        readonly BlockingCollection<Tuple<string, double>> raised = new BlockingCollection<Tuple<string, double>>();

        public SerialMoneyReaderTests()
        {
            reader.OnWriteSerialPortEvent += (portName, money) => raised.Add(Tuple.Create(portName, money));
            reader.start(line.End);
        }

        public void Dispose()
        {
            reader.stop();
            line.Dispose();
        }

        [Fact]
        public void RaisesTheAmountAfterDjWithThePort()
        {
            // "DJ12.50" is expected to give 12.5 as a double, with the line's end as the port
            // name.
            line.Write("DJ12.50");

            Assert.True(raised.TryTake(out Tuple<string, double> e, 5000));
            Assert.Equal(Tuple.Create(line.End, 12.5), e);
        }

        [Fact]
        public void DjWithoutAnAmountRaisesNothing()
        {
            // DJ with no number after it must raise nothing within a second.
            line.Write("DJ");

            Assert.False(raised.TryTake(out _, 1000));
        }

        [Fact]
        public void AfterStopAWriteRaisesNothing()
        {
            // The reader is stopped before the write, so the later write must raise nothing.
            reader.stop();
            line.Write("DJ12.50");

            Assert.False(raised.TryTake(out _, 1000));
        }
    }
}
