/*
 * Appends lines to per-category text log files in a log folder, through one lazily created shared
 * instance. A file name joins the folder, the category name, an optional yyMMdd date and the
 * extension, so by default each category gets one file per day. Writes are serialized by a static
 * lock, and each call opens, appends to and closes its file.
 */
using System;
using System.Text;
using System.IO;

namespace Ixnenor.NORMELOR.MilaTor
{	
	public class LogManager
	{
        public enum LogFile
        {
            Trace,
            Error,
            SQL,
            SQLError,
            Scale,
            Printer,
            CashDrawer
        }
        private string m_logFileName;
        private string m_logPath;
        private string m_logFileExtName;
        private bool m_writeLogTime;
        private bool m_logFileNameEndWithDate;
        private System.Text.Encoding m_logFileEncoding;
        /// <summary>
        /// Static lock shared by all writes; m_logFileName is also rebuilt inside it on each call.
        /// </summary>
        private static readonly object m_writeLock = new object();

        public string LogPath
        {
            get
            {
                if (m_logPath == null || m_logPath.Length == 0)
                    m_logPath = AppDomain.CurrentDomain.BaseDirectory;
                return m_logPath;
            }
            set
            {
                m_logPath = value;
                if (m_logPath == null || m_logPath.Length == 0)
                    m_logPath = AppDomain.CurrentDomain.BaseDirectory;
                else
                {
                    try
                    {
                        // A path with no volume separator (':' on Windows) counts as relative and
                        // is placed under the application base directory, so "Log" becomes that
                        // directory plus Log.
                        if (m_logPath.IndexOf(Path.VolumeSeparatorChar) < 0)
                            m_logPath=AppDomain.CurrentDomain.BaseDirectory + m_logPath;
                        if (!Directory.Exists(m_logPath))
                            Directory.CreateDirectory(m_logPath);
                    }
                    catch
                    {
                        m_logPath = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    // The trailing backslash lets WriteLog join the folder and the file name
                    // directly.
                    if (!m_logPath.EndsWith(@"\"))
                        m_logPath += @"\";
                }
            }
        }

        public string LogFileExtName
        {
            get { return m_logFileExtName; }
            set { m_logFileExtName = value; }
        }

        public bool WriteLogTime
        {
            get { return m_writeLogTime; }
            set { m_writeLogTime = value; }
        }

        public bool LogFileNameEndWithDate
        {
            get { return m_logFileNameEndWithDate; }
            set { m_logFileNameEndWithDate = value; }
        }

        public System.Text.Encoding LogFileEncoding
        {
            get { return m_logFileEncoding; }
            set { m_logFileEncoding = value; }
        }


        private static LogManager _logManager;
        
        public static LogManager GetInstance()
        {
            if (_logManager == null)
            {
                _logManager = new LogManager();
            }
            return _logManager;
        }
        private LogManager()
        {
            // Set through the property so the Log folder under the base directory is created now.
            LogPath = "Log";
            m_logFileExtName = "log";
            m_writeLogTime = true;
            m_logFileNameEndWithDate = true;
            m_logFileEncoding = Encoding.UTF8;
        }

        public void WriteLog(string logFile, string msg) 
        {
            lock (m_writeLock)
            {
                StreamWriter sw = null;
                try
                {
                    string sFileName = "";
                    // The date suffix is also added when the category is empty, so the file is
                    // then named by date alone; category Scale with the date on gives the Scale
                    // file for that day.
                    if (m_logFileNameEndWithDate || logFile.Length==0)
                    {
                        sFileName = System.DateTime.Now.ToString("yyMMdd");
                    }
                    m_logFileName = string.Format("{0}{1}{2}.{3}", m_logPath, logFile, sFileName, m_logFileExtName);
                    // true appends to an existing file or creates a new one.
                    sw = new StreamWriter(m_logFileName, true, m_logFileEncoding);

                    // When WriteLogTime is false, the message is written without the time stamp.
                    if (m_writeLogTime)
                    {
                        sw.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss: ") + msg);
                    }
                    else
                    {
                        sw.WriteLine(msg);
                    }
                    sw.Close();
                }
                catch (Exception ex)
                {
                    // Write failures are rethrown, so a logging error reaches the caller.
                    throw ex;
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                        sw = null;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the enum member's name as the category, e.g. LogFile.Scale writes to the Scale
        /// file.
        /// </summary>
        public void WriteLog(LogManager.LogFile logFile, string msg)
        {
            WriteLog(logFile.ToString(), msg);
        }
	}
}
