/*
 * Wraps an ActiveX serial-port monitor control for a banknote recognizer. The constructor places
 * the control inside a private Form and hooks its OnMonitor event. StartService or FindAutoLedCom
 * then start monitoring on one or more ports, and each received frame is decoded as GB2312 text.
 * That text goes raw to OnWriteSerialPortEvent subscribers or, when there are none, through a
 * regex that extracts a yuan amount for RecognizeEvent. StopService stops monitoring, disposes the
 * control and sets the field to null.
 */
using AxCommMonitorX11;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;
using LogHelper;
using CommonHelper;
using GlobalParams;

namespace RecognizeMoney
{
    /// <summary>
    /// 纸币识别器助手
    /// CommMonitorX OCX窗口打开 关闭 设置参数监听触发事件操作 
    /// </summary>
    public class HelperSerialPortAxCommMonitorX11 : IMoney
    {
        #region 常量变量声明
        /// <summary>
        /// Matches a line holding a '+' and digits, followed later by a bracketed amount such as
        /// [20元]; the Re group captures the digits. Because . excludes newlines and the .* before
        /// the bracket is greedy, each match covers one line and takes the last bracket on it, e.g.
        /// 'A+5 [10元] [20元]' yields 20.
        /// </summary>
        string moneyRegex = @".*\+[0-9]+.*\[(?<Re>\d+)元\].*";
        AxCCommMonitorX CmmMonitor;
        string startWith = "";
        Control MainControl;
        /// <summary>
        /// 是否激活状态
        /// </summary>
        public bool Active
        {
            get { return isActived; }
        }

        /// <summary>
        /// Written only by StartService from StartMonitor's result, so it stays false until a start
        /// succeeds and turns false again after a failed one.
        /// </summary>
        bool isActived;
        #endregion

        #region 构造函数
        public HelperSerialPortAxCommMonitorX11()
        {
            MainControl = new Form();
            CmmMonitor = new AxCCommMonitorX();
            // The true flag allows one recovery attempt if initialisation throws.
            InitCommMonitorX(true);
            LogHelper.Log.Info("<纸币识别器助手Start>", null);
        }
        #endregion

        #region 事件相关的方法实现

        /// <summary>
        /// 写串口传递的事件
        /// </summary>
        public event OnWriteSerialPortHandleOCX OnWriteSerialPortEvent;
        /// <summary>
        ///调用OCX插件
        /// </summary>
        private void InitCommMonitorX(bool isInit = true)
        {
            try
            {
                CmmMonitor.BeginInit();
                CmmMonitor.Location = new System.Drawing.Point(1, 1);
                CmmMonitor.Name = "CmmMonitor";
                CmmMonitor.Size = new System.Drawing.Size(1, 1);
                CmmMonitor.OnMonitor += new AxCommMonitorX11.ICommMonitorXEvents_OnMonitorEventHandler(this.onCmmM_OnMonitor);
                this.MainControl.Controls.Add(CmmMonitor);
                MainControl.ResumeLayout(false);
                CmmMonitor.EndInit();
                LogHelper.Log.Info((isInit ? "" : "Find-") + "InitCommMonitorX:成功", null);
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal((isInit ? "" : "Find-") + "InitCommMonitorX:失败", ex);
                // On a first failure, a batch command that copies a map file from Map_All into
                // Recg is written and run. The handler is then detached and the control removed so
                // the retry does not attach them twice. The retry passes false, so a second
                // failure is only logged and the recursion stops there.
                if (isInit)
                {
                    try
                    {
                        string mapFile = Path.Combine(GlobalParams.GlobalMemory.AppStartPath, @"Recg\Vending [量飞1146C EC012] [G].m");
                        string RecgPath = Path.Combine(GlobalParams.GlobalMemory.AppStartPath, "Recg");
                        StringBuilder command = new StringBuilder();
                        command.AppendLine("copy /Y \"Map_All\\Vending [量飞1146C EC012] [G].m\" \"" + mapFile + "\"");
                        if (CommonHelper.cmdHelper.WriteCMDContent(command.ToString(), RecgPath))
                            CommonHelper.ProcessHelper.StartProcessWaitForExit(RecgPath, "Cmd.bat");
                    }
                    catch (Exception exm)
                    {
                        LogHelper.Log.Fatal("处理Find自动寻找命令文件", exm);
                    }

                    //重新构造
                    CmmMonitor.OnMonitor -= new AxCommMonitorX11.ICommMonitorXEvents_OnMonitorEventHandler(this.onCmmM_OnMonitor);
                    this.MainControl.Controls.Remove(CmmMonitor);
                    InitCommMonitorX(false);
                }
            }

        }

        /// <summary>
        /// 开启服务
        /// </summary>
        public void StartService()
        {
            // Monitors the single port name held in the global settings.
            StartService(GlobalStatic.Ins.LedSerialPortMoney);//串口
        }

        private void StartService(string ports)
        {
            try
            {
                isActived = CmmMonitor.StartMonitor(startWith, ports, false);
                string err = "";
                if (!isActived)
                {
                    err = "" + CmmMonitor.LastError;
                    // Known LastError codes append a description after the number, e.g. -253 is
                    // logged as '-253奇偶校验错误'; any other code is logged as the number alone.
                    switch (CmmMonitor.LastError)
                    {
                        case -255://鉴权失败
                            err += "鉴权失败";
                            break;
                        case -253://奇偶校验错误
                            err += "奇偶校验错误";
                            break;
                        case -252://违法监控模式
                            err += "违法监控模式";
                            break;
                        case -254://检测到非法进程
                            err += "得点硕恶意进程";
                            break;
                        default:
                            break;
                    }
                }
                LogHelper.Log.Info("启动服务:" + (isActived ? "True" : ("False,错误信息：" + err)), null);

            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("启动服务", ex);
            }
        }

        private void onCmmM_OnMonitor(object sender, ICommMonitorXEvents_OnMonitorEvent evt)
        {
            try
            {
                string str = "";
                // Only control codes 3 and 4 with a payload are decoded. Any other event leaves
                // str empty, and only code 4 is dispatched below.
                if (evt.dwSize > 0 && (evt.dwCtrlCode == 3 || evt.dwCtrlCode == 4))
                {
                    byte[] buff = (byte[])evt.vtData;
                    LogHelper.Log.Info("监控串口,内容：" + Welbeno.WelbenoCoreExtensions.ByteToString(buff), null);
                    if (buff != null)
                    {
                        // These two fixed frames return before decoding, so no event is raised for
                        // them.
                        if (buff.Length == 2 && buff[0] == 0x0C && buff[1] == 0x00)//串口初始化成功
                            return;
                        if (buff.Length == 4 && buff[3] == 0x00 && buff[0] == 0x1B && buff[1] == 0x73 && (buff[2] == 0x32 || buff[2] == 0x02))
                            return;
                    }
                    str = Encoding.GetEncoding("GB2312").GetString(buff);
                }

                switch (evt.dwCtrlCode)
                {
                    case 4://启动监听成功
                        // Copying the delegate to a local keeps an unsubscription between the null
                        // check and the call from causing a null invocation.
                        OnWriteSerialPortHandleOCX write = OnWriteSerialPortEvent;
                        if (write != null)
                        {
                            // When a subscriber exists, it alone receives the text, and the regex
                            // path is skipped.
                            write(evt.sPortName, str);
                        }
                        else
                        {
                            var ms = Regex.Matches(str, moneyRegex);
                            if (ms.Count > 0)
                            {
                                decimal _money;
                                // Only the last match, meaning the last matching line, is used.
                                // The capture holds only digits, so TryParse fails only on
                                // overflow, and the event then receives decimal.MinValue.
                                if (!decimal.TryParse(ms[ms.Count - 1].Groups["Re"].Value, out _money))
                                    _money = decimal.MinValue;
                                RecognizeHandle recognize = RecognizeEvent;
                                if (recognize != null)
                                {
                                    recognize(_money, null);
                                }
                            }
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("监控串口", ex);
            }

        }

        /// <summary>
        /// 关闭服务
        /// </summary>
        public void StopService()
        {
            try
            {
                // The null check makes a second StopService call do nothing, because the field is
                // cleared after disposal.
                if (CmmMonitor != null)
                {
                    CmmMonitor.StopMonitor();
                    this.MainControl.Controls.Remove(CmmMonitor);
                    CmmMonitor.Dispose();
                    CmmMonitor = null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Error("代码：500 设备关闭 硬币器报错了", ex);
            }
        }

        /// <summary>
        /// 识别OCX响应
        /// </summary>
        public event RecognizeHandle RecognizeEvent;

        /// <summary>
        /// 尝试会搜索与字符串写法雷同的端口出来
        /// </summary>
        public void FindAutoLedCom()
        {
            try
            {
                string allPortSearch = "";
                // Every available port name is joined with ';', e.g. COM1 and COM3 become
                // 'COM1;COM3', and monitoring starts on all of them in one StartMonitor call. With
                // no ports, StartService is not called and Active keeps its value.
                var coms = SerialPort.GetPortNames();
                for (int i = 0; i < coms.Length; i++)
                {
                    string s = coms[i];
                    allPortSearch += s + ";";
                }
                if (!string.IsNullOrWhiteSpace(allPortSearch))
                {
                    allPortSearch = allPortSearch.TrimEnd(';');
                    StartService(allPortSearch);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("处理Find字符串", ex);
            }

        }
        #endregion
    }
}
