using System;
using System.IO;

namespace ErrorLogging
{
    /// <summary>
    /// Appends error and trace lines to ErrorLog.txt in the application's base directory.
    /// </summary>
    public static class ErrorLogs
    {
        public static void WriteLog(string className, string methodName, string message)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt");
            File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + className + "." + methodName + " :: " + message + Environment.NewLine);
        }
    }
}
