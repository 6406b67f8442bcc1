/*
 * Models one GET directive, namely the item name, the maxLength limit (0 when not given) and an
 * optional password.
 */
using System;

namespace com.hp.siam.models
{
    public class SiamGet : SiamDirective
    {
        public string Name { get; internal set; }
        public int MaxValueLength { get; internal set; }
        public string Password { get; internal set; }

        public override bool Equals(SiamDirective other)
        {
            var o = other as SiamGet;
            // Password takes no part in equality or hashing, so two requests for the same item and
            // limit with different passwords compare equal.
            return (object)o != null && Name == o.Name && MaxValueLength == o.MaxValueLength;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SiamGet);
        }

        public override int GetHashCode()
        {
            int hash = 17;

            // Name must be non-null; Create always takes it from the name attribute.
            hash = hash * 23 + Name.GetHashCode();
            hash = hash * 23 + MaxValueLength.GetHashCode();

            return hash;
        }

        public static bool operator !=(SiamGet a, SiamGet b)
        {
            return !(a == b);
        }

        public static bool operator ==(SiamGet a, SiamGet b)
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
