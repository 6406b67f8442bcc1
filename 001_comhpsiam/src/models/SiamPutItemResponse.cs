using System;

namespace com.hp.siam.models
{
    /// <summary>
    /// The result of one put item, as written into a put_response document.
    /// </summary>
    public class SiamPutItemResponse : IEquatable<SiamPutItemResponse>
    {
        public string Name { get; set; }
        public int Code { get; set; }
        public string Info { get; set; }
        public int? Subcode { get; set; }
        public string SubcodeInfo { get; set; }
        public string InterpretAs { get; set; }

        /// <summary>
        /// Subcode and SubcodeInfo are ignored, so results that differ only in those fields compare
        /// equal.
        /// </summary>
        public bool Equals(SiamPutItemResponse other)
        {
            return ((object)other != null) && ((Name == other.Name) && (Code == other.Code) && (Info == other.Info) && (InterpretAs == other.InterpretAs));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SiamPutItemResponse);
        }

        // Return the HashCode of the object
        // When two SiamPutItemResponse objects are equal, this function must return
        // the same value for both
        public override int GetHashCode()
        {
            // Null Name, Info and InterpretAs are skipped. The subcode fields are left out to stay
            // consistent with Equals.
            int hash = 17;
            if (null != this.Name)
            {
                hash = hash * 23 + this.Name.GetHashCode();
            }
            hash = hash * 23 + this.Code.GetHashCode();
            if (null != this.Info)
            {
                hash = hash * 23 + this.Info.GetHashCode();
            }
            if (null != this.InterpretAs)
            {
                hash = hash * 23 + this.InterpretAs.GetHashCode();
            }
            return hash;
        }

        // Implementation of the '!=' operator of the class
        public static bool operator !=(SiamPutItemResponse a, SiamPutItemResponse b)
        {
            // Delegates to == so the null handling lives in one place.
            return !(a == b);
        }

        // Implementation of the '==' operator of the class
        public static bool operator ==(SiamPutItemResponse a, SiamPutItemResponse b)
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
