using com.hp.siam.logging;
using com.hp.siam.core;
using System;

namespace com.hp.siam.models
{
    /// <summary>
    /// A single put directive: a named value to write, with an optional interpretation hint and
    /// password.
    /// </summary>
    public class SiamPut : SiamDirective
    {
        public string Name { get; internal set; }
        public string Value { get; internal set; }
        public string InterpretAs { get; internal set; }
        public string Password { get; internal set; }

        /// <summary>
        /// Password takes no part in equality, so two puts differing only in password compare
        /// equal.
        /// </summary>
        public override bool Equals(SiamDirective other)
        {
            // If parameter is null, return false
            SiamPut rhs = other as SiamPut;
            if ((object)rhs == null)
            {
                return false;
            }
            if ((Name == rhs.Name) && (Value == rhs.Value) && (InterpretAs == rhs.InterpretAs))
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SiamPut);
        }

        // Return the HashCode of the object
        // When two SiamPut objects are equal, this function must return
        // the same value for both
        public override int GetHashCode()
        {
            // A null InterpretAs adds nothing to the hash. Password is left out to stay consistent
            // with Equals.
            int hash = 17;
            hash = hash * 23 + this.Name.GetHashCode();
            hash = hash * 23 + this.Value.GetHashCode();
            if (null != this.InterpretAs)
            {
                hash = hash * 23 + this.InterpretAs.GetHashCode();
            }
            return hash;
        }

        // Implementation of the '!=' operator of the class
        public static bool operator !=(SiamPut a, SiamPut b)
        {
            // Delegates to == so the null handling lives in one place.
            return !(a == b);
        }

        // Implementation of the '==' operator of the class
        public static bool operator ==(SiamPut a, SiamPut b)
        {
            // If both are null, or both are same instance, return true
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }
    }
}
