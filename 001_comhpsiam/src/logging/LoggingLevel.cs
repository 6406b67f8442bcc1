/*
 * Ranks logging verbosity from TraceIn at 0 upward; Never and Critical stand apart at 99 and 100.
 */
namespace com.hp.siam.logging
{
	/// <summary>
	/// Logging verbosity levels
	/// </summary>
	public enum LoggingLevel:uint
	{
		TraceIn     = 0,
		TraceOut    = 1,
		Verbose     = 2,
		Information = 3,
		Warning     = 4,
		Error       = 5,
		Diag        = 6,
		Never       = 99,
		Critical    = 100
	}
}
