/*
 * Writes log lines to the Windows event log under the source name given at construction. The
 * constructor first takes the level argument, lets the registry policy override it, and then
 * applies a size policy to the event log that owns the source; registry and size failures are
 * swallowed, so construction does not throw from them.
 */
namespace com.hp.siam.logging
{
    using System;
    using System.Diagnostics;
    using Microsoft.Win32;

    public class LogListenerEvent : LogListener
    {
        /// <summary>
        /// Upper bound in kilobytes accepted from the size policy; a policy value of 0 also selects
        /// it.
        /// </summary>
        const int MAX_MAX_EVENT_LOG_SIZE = 4194240;

        private string m_sSourceName;

        /// <summary>
        /// Uses "MaxLogSize" as the registry value name for the size policy.
        /// </summary>
        public LogListenerEvent(LoggingLevel eLogLevel, string sSourceName, string sPolicySubkeyName, string sLogLevelPolicyName)
            : this(eLogLevel, sSourceName, sPolicySubkeyName, sLogLevelPolicyName, "MaxLogSize")
        {
        }

        public LogListenerEvent(LoggingLevel logLevel, string sSourceName, string sPolicySubkeyName, string sLogLevelPolicyName, string sLogSizePolicyName)
        {
            _level = logLevel;
            UpdateLogLevelFromRegistry(sPolicySubkeyName, sLogLevelPolicyName);
            UpdateLogSizeFromRegistry(sSourceName, sPolicySubkeyName, sLogSizePolicyName);

            m_sSourceName = sSourceName;
        }


        public override void WriteLine(LoggingLevel severity, DateTime timeStamp, int threadId, string caller, string value)
        {
            try
            {
                // Fields are joined with "|": timestamp with milliseconds, thread id as eight hex
                // digits (thread 26 gives 0000001A), severity padded to 11 characters, caller,
                // then the message.
                var messageTextToLog = timeStamp.ToString("yyyy/MM/dd HH:mm:ss.fff") + "|" +
                                        threadId.ToString("X8") + "|" +
                                        severity.ToString().PadRight(11) + "|" +
                                        caller + "|" +
                                        value;

                // The numeric severity doubles as the event ID; any failure while writing drops
                // the entry without throwing to the caller.
                EventLog.WriteEntry(
                    m_sSourceName, 
                    messageTextToLog,
                    EventTypeFromLevel(severity), 
                    (Int32)severity);
            }
            catch
            {
                // If we are this far out of whack we probably should throw but let's just move on
            }
        }

        /// <summary>
        /// Error and Critical map to Error, Warning to Warning, and every other level, including
        /// the trace levels, to Information.
        /// </summary>
        private EventLogEntryType EventTypeFromLevel(LoggingLevel level)
        {
            EventLogEntryType entryType;

            switch (level)
            {
                case LoggingLevel.Error:
                case LoggingLevel.Critical:
                    entryType = EventLogEntryType.Error;
                    break;
                case LoggingLevel.Warning:
                    entryType = EventLogEntryType.Warning;
                    break;
                case LoggingLevel.Verbose:
                case LoggingLevel.Information:
                    entryType = EventLogEntryType.Information;
                    break;
                default:
                    entryType = EventLogEntryType.Information;
                    break;
            }

            return entryType;
        }


        /// <summary>
        /// Reads an Int32 registry value in kilobytes, 0 meaning the maximum; other values are
        /// rounded down to a multiple of 64 (1000 becomes 960) and applied only if the result lies
        /// from 64 to the maximum, so 50 rounds to 0 and is ignored.
        /// </summary>
        protected void UpdateLogSizeFromRegistry(string sSourceName, string sPolicySubkeyName, string sLogSizePolicyName)
        {
            try
            {
                using (RegistryKey keyPolicySubkey = Registry.LocalMachine.OpenSubKey("Software\\Policies\\HP\\" + sPolicySubkeyName))
                if (keyPolicySubkey != null)
                {
                    Object oLogSizeValue = null;
                    oLogSizeValue = keyPolicySubkey.GetValue(sLogSizePolicyName);
                    // When the value is absent GetType throws here, and the outer catch leaves the
                    // log size unchanged.
                    Type type = oLogSizeValue.GetType();
                    if ((oLogSizeValue != null) && (type == typeof(Int32)))
                    {
                        int iLogSize = (int)oLogSizeValue;
                        if (iLogSize == 0)
                        {
                            iLogSize = MAX_MAX_EVENT_LOG_SIZE;
                        }
                        else
                        {
                            // MaximumKilobytes should be a multiple of 64
                            iLogSize = (iLogSize / 64) * 64;
                        }

                        if ((iLogSize >= 64) && (iLogSize <= MAX_MAX_EVENT_LOG_SIZE))
                        {
                            // "." names the local computer; an empty log name skips the size
                            // change.
                            string sLogName = System.Diagnostics.EventLog.LogNameFromSourceName(sSourceName, ".");
                            if (!string.IsNullOrEmpty(sLogName))
                            {
                                var objEventLog = default(EventLog);
                                try
                                {
                                    objEventLog = new System.Diagnostics.EventLog(sLogName);
                                    if (objEventLog != null)
                                    {
                                        objEventLog.MaximumKilobytes = iLogSize;
                                    }
                                }
                                finally
                                {
                                    // The log object is disposed even if setting MaximumKilobytes
                                    // throws; that exception still reaches the outer catch.
                                    if (objEventLog != null)
                                    {
                                        objEventLog.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Suppress this error; leave the default
            }
        }
    }
}
