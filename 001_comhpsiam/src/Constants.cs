namespace com.hp.siam
{
    public static class Constants
    {
        public const string SIAM_NAMESPACE = "http://frameworks.hp.com/siam";

        /// <summary>
        /// The leading @ sets these names apart from ordinary request method names.
        /// </summary>
        public const string PRIVATE_METHOD_ENTER_MANAGED_STATE = "@enter-managed-mode";
        public const string PRIVATE_METHOD_EXIT_MANAGED_STATE = "@exit-managed-mode";
        public const string PRIVATE_METHOD_SET_MACHINE_POLICY = "@set-machine-group-policy";

        /// <summary>
        /// The format slot takes the provider's CorrelationID; the key holds its Managed state value.
        /// </summary>
        public const string REGISTRY_KEY_PATTERN_STATE = @"SOFTWARE\HP\SIAM\SCCM\{0}";
    }

    /// <summary>
    /// Item Disposition Codes
    /// </summary>
    public enum ItemDispositionCode
    {
        Success = 0,
        FailedItemNotKnown = 1,
        FailedNoPermission = 2,
        FailedIncorrectType = 3,
        FailedWriteNotAllowed = 4,
        FailedTimeout = 5,
        FailedSystemError = 6,
        FailedNotSupported = 7,
        FailedConnectionError = 8,
        FailedInvalidValue = 9,
        /// <summary>
        /// Kept far from the numbered codes so that new specific failures can be added below it.
        /// </summary>
        FailedOther = 999
    }

    /// <summary>
    /// Document Disposition Codes
    /// </summary>
    public enum DocumentDispositionCode
    {
        Success = 0,
        FailedParserError = 1,
        FailedSecurityError = 2,
        FailedEmptyObject = 3,
        FailedUnexpectedDirective = 4,
        FailedInterfaceNotAllowed = 5,
        FailedWithRollback = 6,
        FailedRollbackNotSupported = 7,
        /// <summary>
        /// Set apart from the parse and rollback failures at 100.
        /// </summary>
        FailedRequestNotHandled = 100
    }

    /// <summary>
    /// Level of tracing / logging
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Higher numbers mean more detail here, which is the reverse of the order in LoggingLevel.
        /// </summary>
        TraceIn = 6,
        TraceOut = 5,
        Verbose = 4,
        Information = 3,
        Warn = 2,
        Error = 1
    };

    /// <summary>
    /// Request directive type
    /// </summary>
    public enum SiamRequestDirectiveType
    {
        Any,
        Get,
        Put,
        Exec
    }

    /// <summary>
    /// Response directive type
    /// </summary>
    public enum SiamResponseDirectiveType
    {
        Any,
        GetResponse,
        PutResponse,
        ExecResponse
    }
}
