/*
 * Holds one named EXEC parameter with an optional InterpretAs hint and its text value, equal only
 * when all three fields match.
 */
using System;

namespace com.hp.siam.models
{
    public class SiamExecParameter : IEquatable<SiamExecParameter>
    {
        public string Name { get; set; }
        public string InterpretAs { get; set; }
        public string Value { get; set; }

        public bool Equals(SiamExecParameter other)
        {
            return ((object)other != null && Name == other.Name && InterpretAs == other.InterpretAs && other.Value == Value);
        }

        public override bool Equals(object other)
        {
            return Equals(other as SiamExecParameter);
        }

        public override int GetHashCode()
        {
            int hash = 17;

            // Name must be non-null. A null Value adds 0, while a null InterpretAs is skipped
            // entirely: for Name n, Value v and no InterpretAs the result is (17*23 + h(n))*23 +
            // h(v).
            hash = hash * 23 + Name.GetHashCode();
            hash = hash * 23 + (Value != null ? Value.GetHashCode() : 0);

            if (InterpretAs != null) hash = hash * 23 + InterpretAs.GetHashCode();

            return hash;
        }

        public static bool operator !=(SiamExecParameter a, SiamExecParameter b)
        {
            return !(a == b);
        }

        public static bool operator ==(SiamExecParameter a, SiamExecParameter b)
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
