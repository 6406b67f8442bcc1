/*
 * Declares an abstract WMI event class whose subclasses supply the event's key and the name, data
 * and description that WMI reads.
 */
using System.Management.Instrumentation;

namespace com.hp.siam.core
{
	[ManagementEntity(Name = "SW_ManagedServiceEventBase", External = true)]
	[InstrumentationClass(InstrumentationType.Event)]
	public abstract class SW_ManagedServiceEventBase : SW_BaseObject
	{
		[ManagementKey]
		public abstract override string ID { get; }

		[ManagementProbe]
		public abstract string EventName { get; }

		[ManagementProbe]
		public abstract string EventData { get; }

		[ManagementProbe]
		public abstract string EventDescription { get; }
	}
}
