/*
 * Exercises HelperVirtualSerialPort with two serial lines, one written as its input port and one
 * read as its output port. The constructor resets the pattern and port settings for every test,
 * because GlobalStatic.Ins is one shared instance that tests change. Raised amounts are queued
 * with their sender, so each test can wait with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using GlobalParams;
using Xunit;

namespace RecognizeMoney.Tests
{
    public class HelperVirtualSerialPortTests : IDisposable
    {
        const string Frame = "A+3 [100元]";
        readonly SerialLine input = new SerialLine();
        readonly SerialLine output = new SerialLine();
        readonly HelperVirtualSerialPort helper = new HelperVirtualSerialPort();
        readonly BlockingCollection<Tuple<decimal, object>> raised = new BlockingCollection<Tuple<decimal, object>>();

        public HelperVirtualSerialPortTests()
        {
            // Null means the helper's own default pattern applies, which finds 100 in "A+3
            // [100元]".
            GlobalStatic.Ins.SerailMoitorSRegex = null;
            GlobalStatic.Ins.VirtualPortNameIn = input.End;
            GlobalStatic.Ins.VirtualPortBaurateIn = 9600;
            GlobalStatic.Ins.VirtualPortNameOut = output.End;
            helper.RecognizeEvent += (money, sender) => raised.Add(Tuple.Create(money, sender));
        }

        public void Dispose()
        {
            helper.StopService();
            input.Dispose();
            output.Dispose();
        }

        [Fact]
        public void RecognizesTheAmountAndForwardsTheFrame()
        {
            helper.StartService();
            input.Write(Frame);

            Assert.True(raised.TryTake(out Tuple<decimal, object> e, 5000));
            Assert.Equal(100m, e.Item1);
            Assert.Same(helper, e.Item2);
            // The frame is forwarded unchanged, and its UTF-8 byte count is 12 (nine ASCII bytes
            // plus three for 元), which tells Read how much to take.
            Assert.Equal(Frame, output.Read(Encoding.UTF8.GetByteCount(Frame)));
        }

        [Fact]
        public void TextWithoutAnAmountIsForwardedAndRaisesNothing()
        {
            helper.StartService();
            input.Write("A+3 [--]");

            // Text is forwarded even when no amount is recognized, and 8 is the byte length of
            // this ASCII text.
            Assert.Equal("A+3 [--]", output.Read(8));
            Assert.False(raised.TryTake(out _, 1000));
        }

        [Fact]
        public void WithoutAnOutputPortTheAmountIsStillRecognized()
        {
            // "dev_" means there is no output port, yet recognition still works.
            GlobalStatic.Ins.VirtualPortNameOut = "dev_";
            helper.StartService();
            input.Write(Frame);

            Assert.True(raised.TryTake(out Tuple<decimal, object> e, 5000));
            Assert.Equal(100m, e.Item1);
        }

        [Fact]
        public void ASetPatternReplacesTheDefault()
        {
            // The amount comes from the pattern's named group money, so "PAY25" gives 25.
            GlobalStatic.Ins.SerailMoitorSRegex = @"PAY(?<money>\d+)";
            helper.StartService();
            input.Write("PAY25");

            Assert.True(raised.TryTake(out Tuple<decimal, object> e, 5000));
            Assert.Equal(25m, e.Item1);
        }

        [Fact]
        public void AfterStopServiceAWriteRaisesNothing()
        {
            helper.StartService();
            helper.StopService();
            input.Write(Frame);

            // After StopService, input written to the line raises nothing within a second.
            Assert.False(raised.TryTake(out _, 1000));
        }
    }
}
