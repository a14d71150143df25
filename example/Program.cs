/*
 * Picks a money reader from the first argument, fills the shared GlobalStatic settings it needs,
 * and subscribes a printer to its events. Each case stores that reader's stop method in one
 * delegate. The main thread then waits on the console while amounts arrive.
 */
using System;
using GlobalParams;
using RecognizeMoney;

namespace Example
{
    /// <summary>
    /// Starts one reader, prints each amount it recognizes, and stops it on Enter.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Action stop;
            // A missing first argument becomes the empty string, which falls through to the usage
            // text.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "virtual":
                    // The shared settings are filled before the helper is created and started, and
                    // the input baud rate is fixed at 9600 here.
                    GlobalStatic.Ins.VirtualPortNameIn = args[1];
                    GlobalStatic.Ins.VirtualPortBaurateIn = 9600;
                    GlobalStatic.Ins.VirtualPortNameOut = args[2];
                    HelperVirtualSerialPort virtualPort = new HelperVirtualSerialPort();
                    virtualPort.RecognizeEvent += PrintMoney;
                    virtualPort.StartService();
                    stop = virtualPort.StopService;
                    break;
                case "ocx":
                    HelperSerialPortAxCommMonitorX11 ocx = new HelperSerialPortAxCommMonitorX11();
                    ocx.RecognizeEvent += PrintMoney;
                    if (args.Length > 1)
                    {
                        // The value may list several ports separated by ';'.
                        GlobalStatic.Ins.LedSerialPortMoney = args[1];
                        ocx.StartService();
                    }
                    else
                    {
                        ocx.FindAutoLedCom();
                    }
                    Console.WriteLine("Active: " + ocx.Active);
                    stop = ocx.StopService;
                    break;
                case "hhd":
                    SerialMoneyReader reader = new SerialMoneyReader();
                    // This reader reports a port name and a double instead of a decimal, so it
                    // gets its own lambda rather than PrintMoney.
                    reader.OnWriteSerialPortEvent += (portName, money) => Console.WriteLine(portName + " " + money);
                    reader.start(args[1]);
                    stop = reader.stop;
                    break;
                default:
                    Console.WriteLine("usage: Example.exe virtual IN OUT | ocx [PORT] | hhd PORT");
                    return;
            }
            // The usage case returns before reaching here, so stop is always assigned once Enter
            // is pressed.
            Console.ReadLine();
            stop();
        }

        /// <summary>
        /// Matches RecognizeHandle, and the sender is ignored.
        /// </summary>
        static void PrintMoney(decimal money, object sender)
        {
            Console.WriteLine(money);
        }
    }
}
