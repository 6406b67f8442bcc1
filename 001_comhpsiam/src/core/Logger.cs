/*
 * Wraps one shared hpLog instance that has three listeners, and exposes one method per message
 * kind that forwards straight to it.
 */
namespace com.hp.siam.core
{
    using System.Runtime.CompilerServices;
    using com.hp.siam.core.Properties;
    using com.hp.siam.logging;

    /// <summary>
    /// Front of hpLog that writes to a file, the event log and trace. Each method calls hpLog
    /// directly, so the caller of the Logger sits at stack level 3.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Created when the class is first used; the private constructor makes this the only
        /// instance.
        /// </summary>
        private static readonly Logger _instance = new Logger();
        public static Logger Instance { get { return _instance; } }

        private hpLog _log = new hpLog();

        private Logger()
        {
            // The frame count depends on each wrapper calling hpLog directly; putting a helper
            // call in between would shift which frame is reported as the caller.
            _log.SetStackLevel(3);
            // Each listener starts at Information and is given the policy subkey and value names,
            // from which its level can be overridden.
            _log.Listeners.Add(new LogListenerFile(LoggingLevel.Information, Settings.PolicySubkeyName, Settings.LogLevelPolicyName, Settings.LogFileName));
            _log.Listeners.Add(new LogListenerEvent(LoggingLevel.Information, Settings.EventSourceName, Settings.PolicySubkeyName, Settings.LogLevelPolicyName));
            _log.Listeners.Add(new LogListenerTrace(LoggingLevel.Information, Settings.PolicySubkeyName, Settings.LogLevelPolicyName));
        }

        /// <summary>
        /// NoInlining keeps this wrapper as a real stack frame, so the stack level set above still
        /// reaches the caller; every method here carries the same attribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void tracein(string value, params object[] objects)
        {
            _log.TraceIn(value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void traceout(string value, params object[] objects)
        {
            _log.TraceOut(value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void verbose(string value, params object[] objects)
        {
            _log.Verbose(value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void warning(string value, params object[] objects)
        {
            _log.Warning(value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void error(string value, params object[] objects)
        {
            _log.Error(value, objects);
        }
    }
}
