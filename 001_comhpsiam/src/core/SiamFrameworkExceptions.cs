/*
 * Exception hierarchy for the framework: SiamFrameworkException is the common base, and
 * SiamFrameworkNotReadyException and SiamTaskFailedException derive from it, so one catch of the
 * base handles all three. SiamTaskFailedException also carries a NativeError code, set from a
 * constructor argument or left at uint.MaxValue when none is given.
 */
namespace com.hp.siam.core
{
    using System;
    using System.Runtime.Serialization;

    //Constructors are standard

    ///<summary>
    /// General framework exception.
    ///</summary>
    [Serializable]
    public class SiamFrameworkException : Exception
    {
        public SiamFrameworkException() { }
        public SiamFrameworkException(string message) : base(message) { }
        public SiamFrameworkException(string message, Exception inner) : base(message, inner) { }
    }

    ///<summary>
    /// Framework shouoldn't even be running.
    ///</summary>
    [Serializable]
    public class SiamFrameworkNotReadyException : SiamFrameworkException
    {
        public SiamFrameworkNotReadyException() { }
        public SiamFrameworkNotReadyException(string message) : base(message) { }
        public SiamFrameworkNotReadyException(string message, Exception inner) : base(message, inner) { }
    }

    ///<summary>
    /// Generic Task exception.
    ///</summary>
    [Serializable]
    public class SiamTaskFailedException : SiamFrameworkException
    {
        /// <summary>
        /// Settable only inside the class; uint.MaxValue here means the constructor was given no
        /// native code.
        /// </summary>
        public uint NativeError { get; private set; }

        /// <summary>
        /// Writes only the base exception's data into the serialization info.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public SiamTaskFailedException()
            : base()
        {
            this.NativeError = uint.MaxValue;
        }

        public SiamTaskFailedException(string message) 
            : base(message)
        {
            this.NativeError = uint.MaxValue;
        }

        public SiamTaskFailedException(string message, Exception inner) 
            : base(message, inner)
        {
            this.NativeError = uint.MaxValue;

        }

        /// <summary>
        /// Chains to the parameterless base constructor, so the exception keeps the default message
        /// while still recording the code.
        /// </summary>
        public SiamTaskFailedException(uint nativeError) 
        {
            this.NativeError = nativeError;
        }

        public SiamTaskFailedException(uint nativeError, string message)
            : base(message)
        {
            this.NativeError = nativeError;
        }

        public SiamTaskFailedException(uint nativeError, string message, Exception inner) 
            : base(message, inner)
        {
            this.NativeError = nativeError;
        }
    }
}
