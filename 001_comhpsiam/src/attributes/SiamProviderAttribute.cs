using System;

namespace com.hp.siam.attributes
{
    /// <summary>
    /// Descriptor Attribute for introspecting classes and loading resources
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SiamProviderAttribute : Attribute
    {
        /// <summary>
        /// Must stay a compile-time constant because it is used as the default value of optional
        /// constructor parameters.
        /// </summary>
        private const string _notSet = "<unknown>";
        public static string NotSet { get { return _notSet; } }

        /// <summary>
        /// Stays false unless the provider says otherwise, so a missing flag never claims rollback
        /// support.
        /// </summary>
        private bool _supportsRollback = false;
        /// <summary>
        /// Indicates whether the provider supports rollback when it fails
        /// </summary>
        public bool SupportsRollback { get { return _supportsRollback; } set { _supportsRollback = value; } }

        private string _publisher;
        /// <summary>
        /// Publisher of the provider, passed to the constructor
        /// </summary>
        public string Publisher { get { return _publisher; } set { _publisher = value; } }

        private string _description;
        /// <summary>
        /// Description of the provider, passed to the constructor
        /// </summary>
        public string Description { get { return _description; } set { _description = value; } }

        private string _version;
        /// <summary>
        /// Version of the provider, passed to the constructor
        /// </summary>
        public string Version { get { return _version; } set { _version = value; } }

        private string _id;
        /// <summary>
        /// ID of the provider, passed to the constructor
        /// </summary>
        public string ID { get { return _id; } set { _id = value; } }

        private string _correlationID;
        /// <summary>
        /// Correlation ID of the provider, passed to the constructor
        /// </summary>
        public string CorrelationID { get { return _correlationID;} set{ _correlationID = value; } }

        /// <summary>
        /// Constructor for the SiamProvider Attribute
        /// </summary>
        /// <param name="CorrelationID">Correlation ID of the provider</param>
        /// <param name="Version">Version of the provider</param>
        /// <param name="Description">Description of the provider, or &lt;unknown&gt;</param>
        /// <param name="ID">ID of the provider</param>
        /// <param name="Publisher">Publisher of the provider, or &lt;unknown&gt;</param>
        /// <param name="SupportsRollback">Whether the provider supports rollback when it fails</param>
        public SiamProviderAttribute(string CorrelationID = _notSet, string Version = _notSet, string ID = _notSet, string Description = _notSet, string Publisher = _notSet, bool SupportsRollback = false)
        {
            // Every text defaults to NotSet, which is how SiamSingletonService finds a missing
            // CorrelationID, Version or ID.
            _version = Version;
            _description = Description;
            _publisher = Publisher;
            _id = ID;
            _supportsRollback = SupportsRollback;
            _correlationID = CorrelationID;
        }

        /// <summary>
        /// Internal function to get an instance of the attribute and expose it as a convenience method to the Manager
        /// </summary>
        internal static SiamProviderAttribute toObject(Type type)
        {
            SiamProviderAttribute ret;
            Type attrType = typeof(SiamProviderAttribute);
            // GetCustomAttributes also looks at base classes, so a provider can inherit this
            // descriptor from its parent type.
            object[] attrs = System.Attribute.GetCustomAttributes(type, attrType);
            // AttributeUsage does not allow the attribute more than once on a class, so taking the
            // first match loses nothing.
            if (attrs.Length > 0)
                ret = (SiamProviderAttribute)attrs[0];
            else
                ret = null;

            // Returns null when the type has no descriptor, and callers must handle that case.
            return ret;
        }
    }
}
