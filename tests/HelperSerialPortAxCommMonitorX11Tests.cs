/*
 * Checks HelperSerialPortAxCommMonitorX11 against a serial line. Each test points the shared
 * LedSerialPortMoney setting at the line's end, writes bytes into the line, and waits on a
 * blocking collection for what the helper raises. The waits have timeouts, so a missing event
 * fails rather than hangs. Dispose stops the helper before the line is closed.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using GlobalParams;
using Xunit;

namespace RecognizeMoney.Tests
{
    public class HelperSerialPortAxCommMonitorX11Tests : IDisposable
    {
        /// <summary>
        /// The second test expects these GB2312 bytes back as the same text, so the helper must
        /// decode this code page.
        /// </summary>
        static readonly byte[] Frame = Encoding.GetEncoding("GB2312").GetBytes("A+3 [100元]");
        readonly SerialLine line = new SerialLine();
        readonly HelperSerialPortAxCommMonitorX11 helper = new HelperSerialPortAxCommMonitorX11();
        readonly BlockingCollection<decimal> raised = new BlockingCollection<decimal>();

        public HelperSerialPortAxCommMonitorX11Tests()
        {
            GlobalStatic.Ins.LedSerialPortMoney = line.End;
            helper.RecognizeEvent += (money, sender) => raised.Add(money);
        }

        public void Dispose()
        {
            helper.StopService();
            line.Dispose();
        }

        [Fact]
        public void RecognizesAnAmountSentInGb2312()
        {
            helper.StartService();
            line.Write(Frame);

            Assert.True(helper.Active);
            Assert.True(raised.TryTake(out decimal money, 5000));
            Assert.Equal(100m, money);
        }

        [Fact]
        public void AWriteSubscriberTakesTheTextInsteadOfRecognition()
        {
            BlockingCollection<Tuple<string, string>> written = new BlockingCollection<Tuple<string, string>>();
            helper.OnWriteSerialPortEvent += (portName, content) => written.Add(Tuple.Create(portName, content));
            helper.StartService();

            line.Write(new byte[] { 0x0C, 0x00 });
            // The two short bytes must not reach the write subscriber, and a one-second wait is
            // how their absence is checked.
            Assert.False(written.TryTake(out _, 1000));

            line.Write(Frame);
            Assert.True(written.TryTake(out Tuple<string, string> text, 5000));
            Assert.Equal(Tuple.Create(line.End, "A+3 [100元]"), text);
            // With a write subscriber attached, the same frame raises no amount.
            Assert.Empty(raised);
        }

        [Fact]
        public void APortThatDoesNotExistLeavesItInactive()
        {
            // A port that does not exist makes StartService leave Active false instead of
            // throwing.
            GlobalStatic.Ins.LedSerialPortMoney = line.End + "-missing";
            helper.StartService();

            Assert.False(helper.Active);
        }
    }
}
