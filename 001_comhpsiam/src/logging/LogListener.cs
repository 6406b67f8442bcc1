/*
 * Abstract sink that receives already formatted log fields; it holds the severity threshold the
 * logger compares against and lets subclasses override that threshold from a machine policy value
 * in the registry.
 */
using System;

namespace com.hp.siam.logging
{
    using Microsoft.Win32;
    using System.Diagnostics;

    abstract public class LogListener
    {
        protected LogListener() { }

        /// <summary>
        /// Threshold compared by the logger; a message whose level is numerically below it skips
        /// this listener.
        /// </summary>
        public LoggingLevel _level = LoggingLevel.Information;

        abstract public void WriteLine(LoggingLevel severity, DateTime timeStamp, int threadId, string caller, string value);

        /// <summary>
        /// Reads HKLM\Software\Policies\HP\&lt;subkey&gt;, value sLogLevelPolicyName; only a string
        /// value is used, parsed case-insensitively as a LoggingLevel name, so "warning" gives
        /// Warning. An absent key, a non-string value or an unknown name leaves the current level.
        /// </summary>
        protected void UpdateLogLevelFromRegistry(string sPolicySubkeyName, string sLogLevelPolicyName)
        {
            try
            {
                using (RegistryKey keyPolicySubkey = Registry.LocalMachine.OpenSubKey("Software\\Policies\\HP\\" + sPolicySubkeyName))
                {
                    if (keyPolicySubkey != null)
                    {
                        Object oLogLevelValue = null;
                        oLogLevelValue = keyPolicySubkey.GetValue(sLogLevelPolicyName);
                        if ((oLogLevelValue != null) && (oLogLevelValue.GetType() == typeof(string)))
                        {
                            _level = (LoggingLevel)Enum.Parse(typeof(LoggingLevel), (string)oLogLevelValue, true); //ignore case
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                // Suppress this error but leave the default
            }
        }
   }
}
