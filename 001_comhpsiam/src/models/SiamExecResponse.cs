/*
 * Collects one result item per EXEC method and serialises them as an exec_response document. New
 * must be used to get an instance, since it creates the responses list. toXml renders each item as
 * si:method with escaped attributes, optional subcode attributes and optional params, then wraps
 * the block with makeXmlResponseDocument under the given disposition. Any exception while
 * rendering is caught and reported as FailedParserError with a null response.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.Security;

namespace com.hp.siam.models
{
    public class SiamExecResponse : SiamDirective
    {
        public static SiamExecResponse New()
        {
            var er = new SiamExecResponse();
            er.responses = new List<SiamExecResponseMethodItem>();

            return er;
        }

        public List<SiamExecResponseMethodItem> responses { get; set; }

        /// <summary>
        /// Both helpers return either an attribute with surrounding spaces or an empty string, so
        /// they can be concatenated straight into the start tag.
        /// </summary>
        private string makeSubcodeInfoString(SiamExecResponseMethodItem r)
        {
            if (string.IsNullOrEmpty(r.SubcodeInfo)) return "";
            else return string.Format(" subcode_info=\"{0}\" ", SecurityElement.Escape(r.SubcodeInfo));
        }

        private string makeSubcodeString(SiamExecResponseMethodItem r)
        {
            // A Subcode of 0 is still written; only a missing value is left out.
            if (!r.Subcode.HasValue) return "";
            else return string.Format(" subcode=\"{0}\" ", r.Subcode);
        }

        public DocumentDispositionCode toXml(DocumentDispositionCode disposition, out string response)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("<si:methods>\n");

                foreach (var method in responses)
                {
                    // SecurityElement.Escape returns null for null input, and concatenating null
                    // gives an empty string, so a null Info is written as info="".
                    sb.Append("<si:method name=\"" + SecurityElement.Escape(method.Method) + "\" " +
                        "code=\"" + method.Code + "\" " + "info=\"" + SecurityElement.Escape(method.Info) + "\" " + makeSubcodeString(method) + makeSubcodeInfoString(method) + "> \n");

                    // The params element appears only when Parameters is non-null; an empty list
                    // still gives an empty si:params element.
                    if (method.Parameters != null)
                    {
                        sb.Append("<si:params>");

                        foreach (var p in method.Parameters)
                        {
                            sb.Append("<si:param name=\"" + SecurityElement.Escape(p.Name) + "\"");
                            if (p.InterpretAs != null) sb.Append(" interpretAs=\"" + SecurityElement.Escape(p.InterpretAs) + "\"");
                            sb.Append(">");

                            // Parameter text is escaped, so values containing <, & or quotes stay
                            // well-formed element content.
                            sb.Append(SecurityElement.Escape(p.Value));

                            sb.Append("</si:param>\n");
                        }

                        sb.Append("</si:params>");
                    }

                    sb.Append("\n</si:method>\n");
                }

                sb.Append("</si:methods>");

                // The signature is taken over the trimmed methods block, while the untrimmed block
                // goes into the document.
                string signature = sign(sb.ToString().Trim());
                response = makeXmlResponseDocument("exec_response", signature, disposition, sb.ToString());

                return DocumentDispositionCode.Success;
            }
            catch (Exception e)
            {
                logger.warning("Failed to convert ExecResponse to XML: " + e.Message);
                response = null;
                return DocumentDispositionCode.FailedParserError;
            }
        }

        public override bool Equals(SiamDirective other)
        {
            var o = other as SiamExecResponse;
            // List<T> has no == overload, so this compares the two lists by reference, not by
            // content.
            return (object)o != null && o.responses == this.responses;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SiamExecResponse);
        }

        public override int GetHashCode()
        {
            int hash = 17;

            // Uses the list's reference-based hash, matching the reference comparison in Equals; a
            // null list throws here.
            hash = hash * 23 + responses.GetHashCode();

            return hash;
        }

        public static bool operator !=(SiamExecResponse a, SiamExecResponse b)
        {
            return !(a == b);
        }

        public static bool operator ==(SiamExecResponse a, SiamExecResponse b)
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
