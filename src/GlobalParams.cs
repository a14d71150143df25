using System;

namespace GlobalParams
{
    /// <summary>
    /// 全局设置，由调用方设置
    /// </summary>
    public class GlobalStatic
    {
        /// <summary>
        /// 共享实例
        /// </summary>
        public static readonly GlobalStatic Ins = new GlobalStatic();

        /// <summary>
        /// 串口协议（正则，金额在 money 组）
        /// </summary>
        public string SerailMoitorSRegex { get; set; }

        /// <summary>
        /// 屏幕串口
        /// </summary>
        public string VirtualPortNameIn { get; set; }

        public int VirtualPortBaurateIn { get; set; }

        /// <summary>
        /// 调度串口，"dev_" 表示没有
        /// </summary>
        public string VirtualPortNameOut { get; set; }

        public int VirtualPortBaurateOut { get; set; }

        /// <summary>
        /// OCX 监控的串口，多个用 ; 分隔
        /// </summary>
        public string LedSerialPortMoney { get; set; }

        /// <summary>
        /// 串口等待时间（毫秒）
        /// </summary>
        public int LedSerialPortTimeOut { get; set; }
    }

    public static class GlobalMemory
    {
        /// <summary>
        /// 宿主程序所在目录
        /// </summary>
        public static string AppStartPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
