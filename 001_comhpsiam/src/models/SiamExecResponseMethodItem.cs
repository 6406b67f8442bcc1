/*
 * Holds the result of one EXEC method: its name, optional parameters, code, info text and optional
 * subcode details.
 */
using System;
using System.Collections.Generic;

namespace com.hp.siam.models
{
    public class SiamExecResponseMethodItem : IEquatable<SiamExecResponseMethodItem>
    {
        public string Method { get; set; }
        public List<SiamExecParameter> Parameters { get; set; }
        public int Code { get; set; }
        public string Info { get; set; }

        public int? Subcode { get; set; }
        public string SubcodeInfo { get; set; }

        public bool Equals(SiamExecResponseMethodItem other)
        {
            // Subcode and SubcodeInfo are left out of equality, and Parameters is a plain List, so
            // two items are equal only if they share the same parameter list instance.
            return ((object)other != null && Method == other.Method && Parameters == other.Parameters && Code == other.Code && Info == other.Info);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SiamExecResponseMethodItem);
        }

        public override int GetHashCode()
        {
            int hash = 17;

            // Method must be non-null; null Parameters and a null Info each add 0.
            hash = hash * 23 + Method.GetHashCode();
            hash = hash * 23 + (Parameters != null ? Parameters.GetHashCode() : 0);
            hash = hash * 23 + Code.GetHashCode();
            hash = hash * 23 + (Info != null ? Info.GetHashCode() : 0);

            return hash;
        }

        public static bool operator !=(SiamExecResponseMethodItem a, SiamExecResponseMethodItem b)
        {
            return !(a == b);
        }

        public static bool operator ==(SiamExecResponseMethodItem a, SiamExecResponseMethodItem b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }
    }
}
