/*
 * Holds the result for one GET item: name, code, info, optional subcode details, the value and its
 * optional type hint.
 */
using System;

namespace com.hp.siam.models
{
    public class SiamGetItemResponse : IEquatable<SiamGetItemResponse>
    {
        public string Name { get; set; }
        public int Code { get; set; }
        public string Info { get; set; }

        public int? Subcode { get; set; }
        public string SubcodeInfo { get; set; }

        public string InterpretAs { get; set; }
        public string Value { get; set; }

        public bool Equals(SiamGetItemResponse other)
        {
            // Subcode and SubcodeInfo do not affect equality, so items that differ only there
            // compare equal.
            return ((object)other != null && Name == other.Name && Code == other.Code && Info == other.Info && InterpretAs == other.InterpretAs && Value == other.Value);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SiamGetItemResponse);
        }

        public override int GetHashCode()
        {
            int hash = 17;

            // Name must be non-null; a null Info or InterpretAs is skipped, while a null Value
            // adds 0.
            hash = hash * 23 + Name.GetHashCode();
            hash = hash * 23 + Code.GetHashCode();
            if (Info != null) hash = hash * 23 + Info.GetHashCode();
            if (InterpretAs != null) hash = hash * 23 + InterpretAs.GetHashCode();
            hash = hash * 23 + (Value != null ? Value.GetHashCode() : 0);

            return hash;
        }

        public static bool operator !=(SiamGetItemResponse a, SiamGetItemResponse b)
        {
            return !(a == b);
        }

        public static bool operator ==(SiamGetItemResponse a, SiamGetItemResponse b)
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
