/*
 * Sends each log line, in the same pipe-separated layout as the other listeners, to
 * System.Diagnostics.Trace, after taking the level from the argument and then any registry policy.
 */
namespace com.hp.siam.logging
{
    using System;
    using System.Diagnostics;

    public class LogListenerTrace : LogListener
    {
        public LogListenerTrace(LoggingLevel logLevel, string sPolicySubkeyName, string sLogLevelPolicyName)
        {
            this._level = logLevel;
            this.UpdateLogLevelFromRegistry(sPolicySubkeyName, sLogLevelPolicyName);
            // AutoFlush is process-wide, so every Trace listener flushes after each write, not
            // only for this listener's output.
            Trace.AutoFlush = true;
        }

        public override void WriteLine(LoggingLevel severity, DateTime timeStamp, int threadId, string caller, string value)
        {
            var s = timeStamp.ToString("yyyy/MM/dd HH:mm:ss.fff") + "|" +
                                    threadId.ToString("X8") + "|" +
                                    severity.ToString().PadRight(11) + "|" +
                                    caller + "|" +
                                    value;

            Trace.WriteLine(s);
        }
    }
}
