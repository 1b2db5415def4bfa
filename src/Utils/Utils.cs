using System;
using System.IO;
using System.Text;

namespace Utils
{
    public static class Utils
    {
        /// <summary>
        /// Write the text to the file as UTF-8
        /// </summary>
        /// <param name="append"> TRUE - add to the end of the file ; FALSE - overwrite it </param>
        /// <param name="err"> If Error - the text of the error is return here </param>
        /// <returns> TRUE - if the text was written ; FALSE - if Errors </returns>
        public static bool FileWrite(string path, bool append, string text, ref string err)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(path, append, Encoding.UTF8))
                {
                    sw.Write(text);
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Add one line to the log file, the current date and time before the text
        /// </summary>
        public static void FileWriteToLog(string logFile, string text)
        {
            string err = "";
            FileWrite(logFile, true, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine, ref err);
        }
    }
}
