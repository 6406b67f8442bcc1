/*
 * Logger that fans each message out to its registered listeners. Calls to the public level methods
 * remain only in code compiled with TRACE defined, and each forwards to one synchronized
 * WriteLine, which does no work unless some listener's threshold admits the level, then formats
 * the message, names the calling method from the stack and hands the same timestamp, thread id and
 * caller string to every admitting listener. The caller lookup depends on the frame depth in
 * m_nStackLevel, changed through SetStackLevel.
 */
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Threading;

namespace com.hp.siam.logging
{
    /// <summary>
    /// Class: hpLog
    /// Usage: This is the logger class
    /// </summary>
    internal class hpLog
    {
        /// <summary>
        /// Callers add listeners directly; each one's _level decides whether it receives a given
        /// message.
        /// </summary>
        public List<LogListener> Listeners = new List<LogListener>();
        private int m_nStackLevel = 2;	// Determines how deep in a stack to get the caller, eg m_nStackLevel =2 gives the caller of the caller

        // Constructor
        public hpLog()
        {

        }
        
        /// <summary>
        /// Synchronized locks the instance, so concurrent calls are written one whole message at a
        /// time; NoInlining keeps this method as its own frame, which the stack depth count relies
        /// on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized | MethodImplOptions.NoOptimization)]
        private void WriteLine(LoggingLevel level, string value, params object[] objects)
        {
            // Make sure that at least one of the listeners is going to want to log at this level. Otherwise don't
            // spend any time formatting the string and getting the stack trace
            bool bLogMessage = false;
            foreach (LogListener listener in Listeners)
            {
                // Numeric comparison: a listener admits a level whose value is at least its
                // threshold's.
                if ((int)level >= (int)listener._level)
                {
                    bLogMessage = true;
                    break;
                }
            }
            if (bLogMessage)
            {

                // Format the value if there are supplied objects
                try
                {
                    // Formatting happens only with arguments, so a message holding literal braces
                    // and no arguments passes through unchanged.
                    if (null != objects && objects.Length != 0)
                    {
                        value = String.Format(value, objects);
                    }
                }
                catch 
                {
                    // For example Information("{0} {1}", x) has too few arguments, so the raw
                    // template is logged behind this prefix.
                    value = "*** MISMATCHED {}'s and args *** " + value; 
                }

                // Get the caller
                string caller = "";

                // Get the time
                DateTime timeStamp = DateTime.Now;

                // Get the thread ID
                int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

                // Get stack method information
                var stackTrace = new StackTrace();
                // This relies on the call path being exactly caller → public level method →
                // WriteLine. An extra helper frame in between would log the wrong method. A level
                // past the end of the stack takes its outermost frame.
                var stackFrame = stackTrace.GetFrame(Math.Min(m_nStackLevel, stackTrace.FrameCount - 1));
                // Frame 0 is this method, frame 1 the public level method and frame 2, the
                // default, its caller.
                var methodBase = stackFrame.GetMethod();
                // Type::Method uses the reflected type's short name, so a nested type appears
                // without its outer type, for example Worker::Run.
                caller = (methodBase.ReflectedType.Name != null ? methodBase.ReflectedType.Name : string.Empty) + "::" + methodBase.Name;
                // The assembly name is prefixed in brackets only for code outside the entry
                // assembly, giving for example [Lib]Worker::Run.
                if (Assembly.GetEntryAssembly() != methodBase.ReflectedType.Assembly)
                {
                    caller = "[" + methodBase.ReflectedType.Assembly.GetName().Name + "]" + caller;
                }
                // Appends the signature, e.g. [Lib]Worker::Run{void(int,string)}; constructors get
                // an empty pair of braces because MethodSignature returns null for them.
                caller = caller + "{" + MethodSignature(methodBase) + "}";

                // Write the log line
                foreach (LogListener listener in Listeners)
                {
                    if ((int)level >= (int)listener._level)
                    {
                        // Every admitted listener gets the same timestamp, thread id and caller,
                        // computed once above.
                        listener.WriteLine(level, timeStamp, threadId, caller, value);
                    }
                }
            }
        }

        /// <summary>
        /// Recurses through array, by-ref and pointer types, uses C# keywords for the listed
        /// primitives and FullName for everything else, so int[][] gives "int[][]", a ref string
        /// parameter "string&amp;" and decimal "System.Decimal".
        /// </summary>
        private static string FriendlyTypeName(Type type)
        {
            string friendlyName = null;
            if (type == null)
            {
                throw new ArgumentNullException();
            }
            if (type.IsArray)
            {
                friendlyName = FriendlyTypeName(type.GetElementType()) + "[]";
            }
            else if (type.IsByRef)
            {
                friendlyName = FriendlyTypeName(type.GetElementType()) + "&";
            }
            else if (type.IsPointer)
            {
                friendlyName = FriendlyTypeName(type.GetElementType()) + "*";
            }
            else
            {
                if (type == typeof(void))
                {
                    friendlyName = "void";
                }
                else if (type == typeof(string))
                {
                    friendlyName = "string";
                }
                else if (type == typeof(char))
                {
                    friendlyName = "char";
                }
                else if (type == typeof(bool))
                {
                    friendlyName = "bool";
                }
                else if (type == typeof(sbyte))
                {
                    friendlyName = "sbyte";
                }
                else if (type == typeof(short))
                {
                    friendlyName = "short";
                }
                else if (type == typeof(int))
                {
                    friendlyName = "int";
                }
                else if (type == typeof(long))
                {
                    friendlyName = "long";
                }
                else if (type == typeof(byte))
                {
                    friendlyName = "byte";
                }
                else if (type == typeof(ushort))
                {
                    friendlyName = "ushort";
                }
                else if (type == typeof(uint))
                {
                    friendlyName = "uint";
                }
                else if (type == typeof(ulong))
                {
                    friendlyName = "ulong";
                }
                else if (type == typeof(IntPtr))
                {
                    friendlyName = "IntPtr";
                }
                else if (type == typeof(UIntPtr))
                {
                    friendlyName = "UIntPtr";
                }
                else if (type == typeof(float))
                {
                    friendlyName = "float";
                }
                else if (type == typeof(double))
                {
                    friendlyName = "double";
                }
                else if (type == typeof(object))
                {
                    friendlyName = "object";
                }
                else
                {
                    friendlyName = type.FullName;
                }
            }
            return friendlyName;
        }

        /// <summary>
        /// Comma-separated with no spaces, e.g. "int,string"; a method without parameters gives an
        /// empty string.
        /// </summary>
        private static string FriendlyArgumentList(System.Reflection.ParameterInfo[] args)
        {
            string argList = string.Empty;
            if (args == null)
            {
                throw new ArgumentNullException();
            }
            foreach (System.Reflection.ParameterInfo param in args)
            {
                if (argList.Length > 0)
                {
                    argList += ",";
                }
                argList += FriendlyTypeName(param.ParameterType);
            }
            return argList;
        }

        /// <summary>
        /// Only a MethodInfo gets "returnType(args)", with parameter types but no names; any other
        /// MethodBase, such as a constructor, yields null.
        /// </summary>
        private static string MethodSignature(System.Reflection.MethodBase methodBase)
        {
            string returnValue = null;
            if (methodBase == null)
            {
                throw new ArgumentNullException();
            }
            if (methodBase is System.Reflection.MethodInfo)
            {
                System.Reflection.MethodInfo methodInfo = methodBase as System.Reflection.MethodInfo;
                returnValue = FriendlyTypeName(methodInfo.ReturnType) + "(" + FriendlyArgumentList(methodBase.GetParameters()) + ")";
            }
            return returnValue;
        }

        /// <summary>
        /// Conditional("TRACE") removes calls from code compiled without TRACE; NoInlining keeps
        /// this frame between the caller and WriteLine so the default stack level names the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceIn(string value)
        {
            // Passes an empty params array, so WriteLine skips String.Format and literal braces in
            // the value are kept.
            this.WriteLine(LoggingLevel.TraceIn, value);
        }

        /// <summary>
        /// With objects, the value is a String.Format template; an empty objects array logs the
        /// template unformatted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceIn(string value, params object[] objects)
        {
            this.WriteLine(LoggingLevel.TraceIn, value, objects);
        }

        /// <summary>
        /// Logs an empty message, so the line shows only the caller and its signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceIn()
        {
            this.WriteLine(LoggingLevel.TraceIn, "");
        }

        /// <summary>
        /// TraceOut, Verbose, Information, Warning, Error, Diag and Critical follow the same
        /// pattern: each overload only fixes the level passed to WriteLine.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceOut(string value)
        {
            this.WriteLine(LoggingLevel.TraceOut, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceOut(string value, params object[] objects)
        {
            this.WriteLine(LoggingLevel.TraceOut, value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceOut()
        {
            this.WriteLine(LoggingLevel.TraceOut, "");
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Verbose(string value)
        {
            this.WriteLine(LoggingLevel.Verbose, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Verbose(string value, params object[] objects)
        {
            this.WriteLine(LoggingLevel.Verbose, value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Information(string value)
        {
            this.WriteLine(LoggingLevel.Information, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Information(string value, params object[] objects)
        {
            this.WriteLine(LoggingLevel.Information, value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Warning(string value)
        {
            this.WriteLine(LoggingLevel.Warning, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Warning(string value, params object[] objects)
        {
            this.WriteLine(LoggingLevel.Warning, value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Error(string value)
        {
            this.WriteLine(LoggingLevel.Error, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Error(string value, params object[] objects)
        {
            this.WriteLine(LoggingLevel.Error, value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Diag(string value)
        {
            this.WriteLine(LoggingLevel.Diag, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Diag(string value, params object[] objects)
        {
            this.WriteLine(LoggingLevel.Diag, value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Critical(string value)
        {
            this.WriteLine(LoggingLevel.Critical, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Critical(string value, params object[] objects)
        {
            this.WriteLine(LoggingLevel.Critical, value, objects);
        }

        /// <summary>
        /// Accepts only 1 to 5 and returns false otherwise, leaving the level unchanged; 1 names
        /// the public level method itself rather than its caller.
        /// </summary>
        public bool SetStackLevel(int nLevel)
        {
            bool bRet = false;
            if ((nLevel > 0) && (nLevel <= 5))
            {
                m_nStackLevel = nLevel;
                bRet = true;
            }
            return bRet;
        }
    }
}
