namespace RecognizeMoney
{
    /// <summary>
    /// 纸币识别器
    /// </summary>
    public interface IMoney
    {
        /// <summary>
        /// 启动服务
        /// </summary>
        void StartService();

        /// <summary>
        /// 停止服务
        /// </summary>
        void StopService();

        /// <summary>
        /// 识别到金额
        /// </summary>
        event RecognizeHandle RecognizeEvent;
    }

    /// <summary>
    /// 识别到金额的事件
    /// </summary>
    public delegate void RecognizeHandle(decimal money, object sender);

    /// <summary>
    /// 监控到写串口的内容（OCX）
    /// </summary>
    public delegate void OnWriteSerialPortHandleOCX(string portName, string content);

    /// <summary>
    /// 监控到写串口的金额
    /// </summary>
    public delegate void OnWriteSerialPortHandle(string portName, double money);
}
