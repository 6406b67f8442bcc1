namespace com.hp.siam.core.Properties
{
    /// <summary>
    /// The Logger's settings: the log file, the event log source, and the policy key and values
    /// under HKLM Software\Policies\HP that set the level.
    /// </summary>
    public static class Settings
    {
        public const string LogFileName = "SiamFramework.log";
        public const string EventSourceName = "SiamFramework";
        public const string PolicySubkeyName = "SIAM";
        public const string LogLevelPolicyName = "LogLevel";
    }
}
