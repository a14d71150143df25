/*
 * Writes a Cmd.bat script into a folder, and runs a file from a folder and blocks until that
 * process exits. Writing reports failure by logging and returning false rather than throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace CommonHelper
{
    public static class cmdHelper
    {
        /// <summary>
        /// 把命令写到目录下的 Cmd.bat
        /// </summary>
        public static bool WriteCMDContent(string content, string folder)
        {
            try
            {
                // Any existing Cmd.bat in the folder is overwritten.
                File.WriteAllText(Path.Combine(folder, "Cmd.bat"), content, Encoding.Default);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log.Error("写入Cmd.bat失败:" + folder, ex);
                return false;
            }
        }
    }

    public static class ProcessHelper
    {
        /// <summary>
        /// 在目录下启动文件并等待其退出
        /// </summary>
        public static void StartProcessWaitForExit(string folder, string fileName)
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(folder, fileName));
            // Relative paths used by the started file resolve against the folder. Without the
            // shell, the file is started directly.
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            // Errors from starting the process are not caught here and reach the caller.
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
            }
        }
    }
}
