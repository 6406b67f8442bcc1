// Stand-in for WMI's provider attributes (System.Management.Instrumentation), which .NET Framework
// brings on Windows and Mono lacks. Only the members the library sets; compiled in off Windows.
using System;

namespace System.Management.Instrumentation
{
    internal sealed class ManagementEntityAttribute : Attribute
    {
        public string Name { get; set; }
        public bool External { get; set; }
    }

    internal sealed class ManagementProbeAttribute : Attribute
    {
        public string Name { get; set; }
    }

    internal sealed class ManagementKeyAttribute : Attribute
    {
    }

    internal sealed class ManagementQualifierAttribute : Attribute
    {
        public ManagementQualifierAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public object Value { get; set; }
    }
}
