using System;
using System.IO;

namespace HLS.BLL
{
    /// <summary>
    /// Appends errors to the program's text log, ErrorLog.txt in C:\BelmeRix (the config's folder),
    /// in the form ClsGeneral.WriteFile writes.
    /// </summary>
    public class Errorlog
    {
        public static void WriteError(string module, string method, string message, Exception ex, string code, string pharmacyName, string computerName)
        {
            try
            {
                Directory.CreateDirectory("C:\\BelmeRix");
                File.AppendAllText("C:\\BelmeRix" + "\\" + "ErrorLog.txt", module + " | " + method + " | " + message + " | " + code + " | " + pharmacyName + " | " + computerName + " | " + (ex == null ? "" : ex.ToString()) + " | " + DateTime.Now + Environment.NewLine + "----------------------------" + "\r\n" + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
