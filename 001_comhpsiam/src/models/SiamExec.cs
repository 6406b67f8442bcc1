/*
 * Models one EXEC directive, namely the method name, its parameter list and an optional password,
 * with value equality that leaves out the password.
 */
using System;

namespace com.hp.siam.models
{
    public class SiamExec : SiamDirective
    {
        public string Method { get; internal set; }

        public SiamExecParameters Parameters { get; internal set; }

        public string Password { get; internal set; }

        public override bool Equals(SiamDirective other)
        {
            var o = other as SiamExec;
            // Parameters are compared with the SiamExecParameters == operator, which ignores
            // order, so the same parameters listed differently still make the directives equal.
            return (object)o != null && Method == o.Method && Parameters == o.Parameters;
        }

        public override bool Equals(object other)
        {
            return Equals(other as SiamExec);
        }

        public override int GetHashCode()
        {
            int hash = 17;

            // Method and Parameters must be non-null here; Create always sets both.
            hash = hash * 23 + Method.GetHashCode();
            hash = hash * 23 + Parameters.GetHashCode();

            return hash;
        }

        public static bool operator !=(SiamExec a, SiamExec b)
        {
            return !(a == b);
        }

        public static bool operator ==(SiamExec a, SiamExec b)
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
