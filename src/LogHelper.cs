/*
 * Writes log lines to standard error with a millisecond timestamp and a level name. Info, Error
 * and Fatal differ only in that name.
 */
using System;

namespace LogHelper
{
    /// <summary>
    /// 日志：每条一行写到标准错误
    /// </summary>
    public static class Log
    {
        public static void Info(string message, Exception ex)
        {
            Write("INFO", message, ex);
        }

        public static void Error(string message, Exception ex)
        {
            Write("ERROR", message, ex);
        }

        public static void Fatal(string message, Exception ex)
        {
            Write("FATAL", message, ex);
        }

        private static void Write(string level, string message, Exception ex)
        {
            // A null exception adds nothing; otherwise the exception's text follows after a space.
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message + (ex == null ? "" : " " + ex));
        }
    }
}
