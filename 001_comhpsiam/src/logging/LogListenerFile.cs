/*
 * Appends each formatted log line to a text file and rolls the file over when it grows too large.
 * The path has environment variables expanded, and a bare file name is placed under
 * %appdata%\hpqlog. The size limit in kilobytes is read from registry policy on first use and
 * cached; WriteLine counts writes and checks the size only after a number of writes tied to that
 * limit, and a rollover copies the file to a numbered sibling and deletes it so the next write
 * starts a new file.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace com.hp.siam.logging
{
    public class LogListenerFile : LogListener
    {
        private string m_sPolicySubkeyName = null;
        private string m_sLogLevelPolicyName = null;
		private string m_sLogFilePath = null;
        private string m_sFileSizePolicyName = null;
        /// <summary>
        /// Writes since the last rollover; halved after a check that found nothing to roll over.
        /// </summary>
        private int m_iLogCounter = 0;
        /// <summary>
        /// -1 means the registry has not been read yet.
        /// </summary>
        private int m_iMaxFileSize = -1;

        /// <summary>
        /// The first read calls GetMaxFileSize and caches the kilobyte result, so later registry
        /// changes are not seen by this instance.
        /// </summary>
        private int MaxFileSize
        {
            get
            {
                int sz = 0;
                if (m_iMaxFileSize == -1)
                {
                    GetMaxFileSize(ref sz);
                    m_iMaxFileSize = sz;
                }
                else
                    sz = m_iMaxFileSize;
                return sz;
            }
        }

        public LogListenerFile(LoggingLevel logLevel, string sPolicySubkeyName, string sLogLevelPolicyName, string sLogFileName)
            : this(logLevel, sPolicySubkeyName, sLogLevelPolicyName, sLogFileName, "MaxLogSize")
        {
        }

        /// <summary>
        /// Policy names are stored before HandleMaxFileSize runs because its size check reads them
        /// through MaxFileSize. Path errors are swallowed, after which writes can fail silently.
        /// </summary>
        public LogListenerFile(LoggingLevel logLevel, string sPolicySubkeyName, string sLogLevelPolicyName, string sLogFileName, string sLogFileSizePolicyName)
        {
            this._level = logLevel;
            this.m_sPolicySubkeyName = sPolicySubkeyName;
            this.m_sLogLevelPolicyName = sLogLevelPolicyName;
            this.m_sFileSizePolicyName = sLogFileSizePolicyName;

            this.UpdateLogLevelFromRegistry(sPolicySubkeyName, sLogLevelPolicyName);
            try 
            {
                // Get the full path of the log file
                m_sLogFilePath = Environment.ExpandEnvironmentVariables(sLogFileName);

                // Extract the directory
                string sLogDirPath = Path.GetDirectoryName(m_sLogFilePath);
                // GetDirectoryName gives an empty string for a bare name, so "app.log" becomes
                // %appdata%\hpqlog\app.log after expansion.
                if (string.IsNullOrEmpty(sLogDirPath))
                {
                    // Path is just a file name so log it to the logfile directory
                    sLogDirPath = Environment.ExpandEnvironmentVariables("%appdata%\\hpqlog");
                    m_sLogFilePath = sLogDirPath + "\\" + m_sLogFilePath;
                }

                // Make sure the logging directory path exists
                Directory.CreateDirectory(sLogDirPath);  
            }
            catch
            {
            }
            
            // Rolls over a file that is already too big before the first line is appended.
            this.HandleMaxFileSize();
        }

        public override void WriteLine(LoggingLevel severity, DateTime timeStamp, int threadId, string caller, string value)
        {
            // The post-increment compares the old count; with the default 10240 KB limit a check
            // runs once the count exceeds 102400. A rollover resets the count, otherwise halving
            // it to about 51200 brings the next check twice as soon.
            if (this.m_iLogCounter++ > (this.MaxFileSize * 10)) {
                if (this.HandleMaxFileSize()){
                    this.m_iLogCounter = 0;
                }
                else
                {
                    this.m_iLogCounter /= 2;
                }
            }

            var s = timeStamp.ToString("yyyy/MM/dd HH:mm:ss.fff") + "|" +
                                    threadId.ToString("X8") + "|" +
                                    severity.ToString().PadRight(11) + "|" +
                                    caller + "|" +
                                    value;

            try
            {
                // The file is opened and closed for each line; if that fails the line is lost.
                using (StreamWriter file = File.AppendText(this.m_sLogFilePath))
                {
                    file.WriteLine(s);
                }
            }
            catch
            {
                // Oops, this time we didn't print it, move one
            }
        }

        /// <summary>
        /// Returns the number after the last underscore of the name without extension, so
        /// "app_0003.log" gives 3 and "app.log" gives -1; a non-numeric suffix or one beyond Int16
        /// range throws, which the rollover loop catches.
        /// </summary>
        public static int GetIndexFromFileName(string sFile)
        {
            string sFileNoExtension = Path.GetFileNameWithoutExtension(sFile);
            int iUnderscoreLocation = sFileNoExtension.LastIndexOf("_");
            if (iUnderscoreLocation == -1)
            {
                return -1;
            }
            return Convert.ToInt16(sFileNoExtension.Substring(iUnderscoreLocation + 1));
        }

        private bool HandleMaxFileSize()
        {
            bool bFileRolledOver = false;
            try
            {
                if (File.Exists(this.m_sLogFilePath)) {
                    // Check the size of the file
                    string sDestFilePath = String.Empty;
                    FileInfo fiSrc = new FileInfo(this.m_sLogFilePath);
                    // The limit is in kilobytes, so the default 10240 rolls over above 10485760
                    // bytes; a limit of 0 or less disables rollover.
                    if ((this.MaxFileSize > 0) && (fiSrc.Length > this.MaxFileSize * 1024))
                    {
                        // The file is too big, look in the directory to see what files already exist
                        string[] rgFiles = Directory.GetFiles(fiSrc.DirectoryName, Path.GetFileNameWithoutExtension(this.m_sLogFilePath) + "_*.log");
                        // Earlier rollovers are the <base>_*.log files in the log's directory; the
                        // new index is one past the highest one parsed, starting from 0 when none
                        // parse.
                        int iMaxOldFileIndex = 0;
                        string sext = null;
                        foreach (string sFile in rgFiles)
                        {
                            try
                            {
                                int iThisFileIndex = GetIndexFromFileName(sFile);
                                if (iThisFileIndex > iMaxOldFileIndex)
                                {
                                    iMaxOldFileIndex = iThisFileIndex;
                                }
                            }
                            catch (Exception) { }
                        }
                        iMaxOldFileIndex++;

                        // Indexes 1 to 9 become four-digit names such as app_0004.log. Otherwise a
                        // file with index 9 or more was found, so rgFiles is not empty, and the
                        // match with the oldest last write time is overwritten.
                        if ( iMaxOldFileIndex < 10 ) {
                            sext = "000" + iMaxOldFileIndex.ToString();
                            sDestFilePath = fiSrc.DirectoryName + "\\" + Path.GetFileNameWithoutExtension(this.m_sLogFilePath) + "_" + sext + ".log"; 
                        } else {
                            // overwrite the oldest log file
                            System.DateTime dtLastWriteTime = File.GetLastWriteTime(rgFiles[0]);
                            string sOldestFile = rgFiles[0];
                            foreach(string sFile in rgFiles){
                                System.DateTime itemLastWriteTime = File.GetLastWriteTime(sFile);
                                if( itemLastWriteTime.CompareTo(dtLastWriteTime) < 0 ) {
                                    dtLastWriteTime = itemLastWriteTime;
                                    sOldestFile = sFile;
                                }
                            }
                            sDestFilePath = sOldestFile;
                        }

                        // Copy the log to the destination file
                        File.Copy(this.m_sLogFilePath, sDestFilePath, true);

                        // Delete the original log
                        File.Delete(this.m_sLogFilePath);
                        
                        // Reached only after the copy with overwrite and the delete both succeed;
                        // any exception falls to the catch and the method returns false.
                        bFileRolledOver = true;
                    }
                }
            }
            catch (Exception) { }
            return bFileRolledOver;
        }

        /// <summary>
        /// Uses an Int32 policy value in kilobytes as given, with no range check; an absent key or
        /// value, another value type or an exception yields 10240.
        /// </summary>
        private void GetMaxFileSize(ref int iMaxFileSize)
        {
            const int iDefaultMaxFileSize = 10240;
            try
            {
                using (RegistryKey keyPolicySubkey = Registry.LocalMachine.OpenSubKey("Software\\Policies\\HP\\" + this.m_sPolicySubkeyName))
                if (keyPolicySubkey != null)
                {
                    Object oLogFileSizeValue = null;
                    oLogFileSizeValue = keyPolicySubkey.GetValue(this.m_sFileSizePolicyName);
                    if ((oLogFileSizeValue != null) && (oLogFileSizeValue.GetType() == typeof(Int32)))
                    {
                        iMaxFileSize = (int)oLogFileSizeValue;
                    }
                    else
                    {
                        iMaxFileSize = iDefaultMaxFileSize;
                    }
               }
                else
                {
                    iMaxFileSize = iDefaultMaxFileSize;
                }
            }
            catch (Exception)
            {
                // We don't want a log listener to throw an exception, because it messes up the program flow
                iMaxFileSize = iDefaultMaxFileSize;
            }
        }
    }
}
