/*
 * Abstract WMI instrumentation entities: the base publishes ID and Class as probes, and the
 * managed-service base makes ID abstract and read-only and adds Description and Publisher for
 * subclasses to supply.
 */
namespace com.hp.siam.core
{
    using System.Management.Instrumentation;

    [ManagementEntity(External = true)]
    public abstract class SW_BaseObject
    {
        [ManagementProbe(Name = "ID")]
        public virtual string ID { get; protected set; }

        /// <summary>
        /// Published to WMI under the probe name MinorSchemaVersion rather than the property name.
        /// </summary>
        [ManagementProbe(Name = "MinorSchemaVersion")]
        public string Class { get; protected set; }
    }

    [ManagementEntity(External = true)]
    public abstract class SW_ManagedServiceBase : SW_BaseObject
    {
        [ManagementProbe]
        public abstract override string ID { get; }

        [ManagementProbe]
        public abstract string Description { get; }

        [ManagementProbe]
        public abstract string Publisher { get; }

    }
}
