using System;

namespace GlobalData
{
    /// <summary>
    /// The program's text log: ErrorLog.txt in C:\BelmeRix, the folder that ClsConfig reads the
    /// config from, each entry a dated line written by ClsGeneral.WriteFile.
    /// </summary>
    public class Errorlog
    {
        public static void TextLog(string text)
        {
            ClsGeneral.WriteFile("C:\\BelmeRix", "ErrorLog.txt", text);
        }

        public static void WriteError(string module, string method, string message, Exception ex)
        {
            TextLog(module + " | " + method + " | " + message + " | " + (ex == null ? "" : ex.ToString()));
        }
    }
}
