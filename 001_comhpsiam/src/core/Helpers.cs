using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using com.hp.siam.attributes;
using com.hp.siam.models;

namespace com.hp.siam.core
{
    internal static class Helpers
    {
        /// <summary>
        /// Reads a DWORD under HKLM\key, or gives defaultValue when the key or value is absent.
        /// </summary>
        public static int getRegistryValue(string key, string name, int defaultValue)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
            {
                if (k == null) return defaultValue;

                return (int)k.GetValue(name, defaultValue);
            }
        }

        /// <summary>
        /// Writes a DWORD under HKLM\key, creating the key.
        /// </summary>
        public static void setRegistryValue(string key, string name, int value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue(name, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Documents are not signed (SiamDirective.sign gives an empty signature), so the parse
        /// status is the result.
        /// </summary>
        public static DocumentDispositionCode validateRequestDirective(DocumentDispositionCode status, bool verboseMode, SiamProviderAttribute attributes)
        {
            return status;
        }

        /// <summary>
        /// Internal directives are those whose name (GET, PUT) or method (EXEC) begins with '@'.
        /// Both lists keep the request order.
        /// </summary>
        public static void splitDirectives(List<SiamDirective> all, out List<SiamDirective> internalDirectives, out List<SiamDirective> regularDirectives)
        {
            internalDirectives = all.Where(isInternal).ToList();
            regularDirectives = all.Where(d => !isInternal(d)).ToList();
        }

        private static bool isInternal(SiamDirective d)
        {
            string name = d is SiamExec ? ((SiamExec)d).Method : d is SiamGet ? ((SiamGet)d).Name : ((SiamPut)d).Name;

            return name.StartsWith("@", StringComparison.Ordinal);
        }

        /// <summary>
        /// Each parameter called name holds a PUT request document. Returns the directives of all
        /// of them in order, and throws SiamFrameworkException for one that does not decode.
        /// </summary>
        public static List<SiamDirective> convertParameter(SiamExecParameters parameters, string name, DocumentParser parser)
        {
            List<SiamDirective> directives = new List<SiamDirective>();

            foreach (SiamExecParameter p in parameters.Where(p => p.Name == name))
            {
                List<SiamDirective> puts;
                bool verboseMode;

                DocumentDispositionCode status = parser.DecodeRequestDirectives(p.Value, out puts, out verboseMode, SiamRequestDirectiveType.Put);
                if (status != DocumentDispositionCode.Success) throw new SiamFrameworkException(string.Format("Parameter {0} holds no valid PUT document: {1}", name, status));

                directives.AddRange(puts);
            }

            return directives;
        }
    }
}
