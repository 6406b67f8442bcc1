/*
 * Provides a parameter list whose equality ignores order: two lists are equal when their counts
 * match and they contain the same set of distinct parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.hp.siam.models
{
    public class SiamExecParameters : List<SiamExecParameter>, IEquatable<SiamExecParameters>
    {
        public bool Equals(SiamExecParameters other)
        {
            if ((object)other != null && Count == other.Count)
            {
                // Except works on distinct elements using the parameters' Equals and GetHashCode,
                // so repeats are not weighed: [a, a, b] and [a, b, b] both have three items and
                // the same set {a, b}, and count as equal.
                return (!other.Except(this).Any() && !this.Except(other).Any());
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SiamExecParameters);
        }

        public override int GetHashCode()
        {
            int hash = 17;

            // Summed over distinct items, so order and repeats leave it unchanged, as in Equals.
            foreach (SiamExecParameter p in this.Distinct()) hash += p.GetHashCode();

            return hash;
        }

        public static bool operator !=(SiamExecParameters a, SiamExecParameters b)
        {
            return !(a == b);
        }

        public static bool operator ==(SiamExecParameters a, SiamExecParameters b)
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
