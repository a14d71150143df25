/*
 * Reads bytes from one serial port on a 100 ms timer, copies them unchanged to a second serial
 * port, and raises RecognizeEvent with an amount pulled out of the text by a regular expression.
 * StartService reads its settings from GlobalParams, opens the input port, starts the timer and
 * then, if a name is configured, opens the output port. StopService closes both ports and stops
 * the timer. Each timer tick is guarded by an interlocked flag, drains the input port, logs the
 * bytes, forwards them, and passes the last regex match's money group to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RecognizeMoney
{
    /// <summary>
    /// 纸币器（虚拟串口方案）
    /// </summary>
    public class HelperVirtualSerialPort : IMoney
    {
        /// <summary>
        /// 读取串口的时间间隔控制（毫秒单位）
        /// </summary>
        System.Timers.Timer _ReadTimer;

        /// <summary>
        /// 识别器事件
        /// </summary>
        private RecognizeHandle _RecognizeEventHandle;

        /// <summary>
        /// 事件
        /// </summary>
        public event RecognizeHandle RecognizeEvent
        {
            // Retries until no other thread has replaced the delegate between reading it and
            // swapping in the combined one, so handlers added at the same time are not lost.
            add
            {
                RecognizeHandle prev, result;
                do
                {
                    prev = _RecognizeEventHandle;
                    result = System.Threading.Interlocked.CompareExchange(ref _RecognizeEventHandle,
                 (RecognizeHandle)Delegate.Combine(prev, value), prev);
                }
                while (result != prev);
            }

            // Works like add. If the handler was never subscribed, Delegate.Remove returns the
            // list unchanged and the loop writes the same value back.
            remove
            {
                RecognizeHandle handle, prev, result;
                do
                {
                    prev = _RecognizeEventHandle;
                    handle = (RecognizeHandle)Delegate.Remove(prev, value);
                    result = System.Threading.Interlocked.CompareExchange(ref _RecognizeEventHandle, handle, prev);
                }
                while (result != prev);
            }
        }



        #region 屏幕串口 + 点钞串口

        /// <summary>
        /// 启动服务
        /// </summary>
        public void StartService()
        {
            try
            {
                //获取串口协议
                string pattern = GlobalParams.GlobalStatic.Ins.SerailMoitorSRegex;
                // A blank setting keeps the current pattern, which at first is the one set in the
                // constructor.
                if (!string.IsNullOrWhiteSpace(pattern))
                {
                    _serialMonitorRegex = pattern;
                }

                //打开屏幕串口
                string portName = GlobalParams.GlobalStatic.Ins.VirtualPortNameIn;
                int baudRate = GlobalParams.GlobalStatic.Ins.VirtualPortBaurateIn;
                // With no input port name, the method returns before touching the timer or either
                // port.
                if (string.IsNullOrWhiteSpace(portName))
                {
                    return;
                }
                // On a restart the previous timer is stopped and the previous port closed first,
                // so the same port name can be opened again and only one timer reads it.
                if (null != _ReadTimer)
                {
                    _ReadTimer.Dispose();
                }
                if (null != _sp)
                {
                    _sp.Close();
                    _sp.Dispose();
                    _sp = null;
                }
                _sp = new System.IO.Ports.SerialPort();
                _sp.PortName = portName;
                _sp.BaudRate = baudRate;
                _sp.Open();

                //创建定时读取
                _ReadTimer = new System.Timers.Timer(100);
                // Elapsed runs on thread-pool threads, so ticks can overlap when a read takes
                // longer than 100 ms; the readingSync flag in the handler makes overlapping ticks
                // exit.
                _ReadTimer.Elapsed += new System.Timers.ElapsedEventHandler(_ReadSerialPortTimerAction);
                _ReadTimer.Start();

                //打开调度串口
                portName = GlobalParams.GlobalStatic.Ins.VirtualPortNameOut;
                // A zero or negative configured baud rate falls back to 9600.
                baudRate = GlobalParams.GlobalStatic.Ins.VirtualPortBaurateOut > 0 ? GlobalParams.GlobalStatic.Ins.VirtualPortBaurateOut : 9600;
                // A name of "dev_" is treated like an empty one: no output port is opened here,
                // and the read handler skips forwarding for it.
                if (string.IsNullOrWhiteSpace(portName) || portName == "dev_")
                {
                    return;
                }
                if (null != _spscoller)
                {
                    _spscoller.Close();
                    _spscoller.Dispose();
                    _spscoller = null;
                }
                _spscoller = new System.IO.Ports.SerialPort();
                _spscoller.PortName = portName;
                _spscoller.BaudRate = baudRate;
                _spscoller.Open();
            }
            catch (Exception ex)
            {
                // Failures are only logged. If one happens after the timer has started, reading
                // goes on without an output port.
                LogHelper.Log.Fatal("HelperVirtualSerialPort:启动串口服务，报错，请确认硬件正常", ex);

            }
        }

        /// <summary>
        /// 主线程阻塞锁
        /// </summary>
        private int readingSync = 0;

        /// <summary>
        /// 定时读取实现
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ReadSerialPortTimerAction(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Exchange sets the flag and returns its old value. A 1 means another tick still holds
            // it, so this tick leaves without reaching the finally block that clears the flag.
            if (System.Threading.Interlocked.Exchange(ref readingSync, 1) == 1)//主线程锁定,直接退出
            {
                return;
            }
            int bytes = 0, i = 0;
            try
            {
                //设置串口等待时间
                System.Threading.Thread.Sleep(GlobalParams.GlobalStatic.Ins.LedSerialPortTimeOut <= 0 ? 200 : GlobalParams.GlobalStatic.Ins.LedSerialPortTimeOut);
                // Gathers every byte read during one tick; for example, reads of 10 and then 4
                // bytes give a 14-byte list.
                System.Collections.Generic.List<byte> list = new List<byte>();
                //读取
                while (true)
                {
                    byte[] buffer = new byte[1024];//定义接收大小,兼容不同的读出字节长度
                    try
                    {
                        //读取串口的结果
                        _sp.ReadTimeout = 100;
                        // Each Read waits at most 100 ms. The timeout exception when no more data
                        // arrives is caught below and ends the loop as the normal exit. If
                        // StopService has nulled _sp, that exception ends the loop the same way.
                        bytes = _sp.Read(buffer, 0, buffer.Length);//接收
                        if (bytes <= 0)
                        {
                            break;
                        }
                        for (i = 0; i < bytes; i++)
                        {
                            list.Add(buffer[i]);
                        }
                    }
                    catch
                    {
                        break;
                    }
                }

                // This return is inside the try, so the finally block still clears the flag.
                if (list.Count <= 0)
                {
                    return;
                }

                //默认字符串元素组合
                string text = Encoding.Default.GetString(list.ToArray());

                // Logs the raw bytes as dash-separated hex pairs, then the decoded text.
                LogHelper.Log.Info("HelperVirtualSerialPort:[step-0]" + BitConverter.ToString(list.ToArray()), null);
                LogHelper.Log.Info("HelperVirtualSerialPort:[step-1]" + text, null);

                //广播转发
                try
                {
                    if (GlobalParams.GlobalStatic.Ins.VirtualPortNameOut != "dev_")
                    {
                        // Reopens the output port if it has been closed since StartService. Errors
                        // here are swallowed, so the amount below is still parsed.
                        if (null != _spscoller && !_spscoller.IsOpen)
                        {
                            _spscoller.Open();
                        }
                        if (null != _spscoller && _spscoller.IsOpen)
                        {
                            LogHelper.Log.Info("HelperVirtualSerialPort:[step-3],串口：" + _spscoller.PortName + ",内容：" + BitConverter.ToString(list.ToArray()), null);
                            _spscoller.Write(list.ToArray(), 0, list.Count);  //转发到下位机
                        }
                    }
                }
                catch (Exception)
                {


                }




                decimal money = 0;

                // Because . does not match a newline, each line yields at most one match. With the
                // default pattern, "+1 [20元]" gives a money group of "20".
                System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(text, _serialMonitorRegex);
                // Only the last match is used. No match, or a value that fails to parse, raises
                // nothing.
                if (null != matches && matches.Count > 0 && decimal.TryParse(matches[matches.Count - 1].Groups["money"].Value, out money))
                {
                    // Copies the delegate to a local so that a concurrent remove cannot leave it
                    // null between the check and the call.
                    RecognizeHandle handle = _RecognizeEventHandle;
                    if (null != handle)
                        handle(money, this);
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("HelperVirtualSerialPort:读取纸币的实际钱的时候，报错！", ex);

            }
            finally
            {
                // Runs on every path once this tick holds the flag, including the empty-read
                // return and logged exceptions.
                System.Threading.Interlocked.Exchange(ref readingSync, 0);//处理完成以后将主线程释放
            }
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public void StopService()
        {
            // Here the ports are closed and dropped, but not disposed as StartService does.
            if (null != _sp)
            {
                _sp.Close();
            }
            _sp = null;
            if (null != _spscoller)
            {
                _spscoller.Close();
            }
            _spscoller = null;
            if (null != _ReadTimer)
            {
                // Removing a newly built delegate works because delegate equality compares the
                // target and the method.
                _ReadTimer.Elapsed -= new System.Timers.ElapsedEventHandler(_ReadSerialPortTimerAction);
                _ReadTimer.Stop();
            }
            _ReadTimer = null;

        }

        /// <summary>
        /// 屏幕的串口
        /// </summary>
        System.IO.Ports.SerialPort _sp = null;

        /// <summary>
        /// 调度屏
        /// </summary>
        System.IO.Ports.SerialPort _spscoller = null;

        /// <summary>
        /// 协议
        /// </summary>
        string _serialMonitorRegex;
        public HelperVirtualSerialPort()
        {
            // Default pattern: a '+' followed by digits, then later on the same line "[digits元]".
            // The greedy .* before \[ makes the last bracket on a line supply the amount; for
            // example, "+1 [5元] [20元]" gives 20.
            this._serialMonitorRegex = @".*\+[0-9]+.*\[(?<money>\d+)元\].*";
        }
        #endregion

    }
}
