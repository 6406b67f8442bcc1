using System.Collections.Generic;
using com.hp.siam.logging;
using com.hp.siam.core;
using System.Text;
using System;
using System.Security;

namespace com.hp.siam.models
{
    /// <summary>
    /// Holds the per-item results of a get request and renders them as a signed get_response
    /// document.
    /// </summary>
    public class SiamGetResponse : SiamDirective
    {
        /// <summary>
        /// Starts with an empty list. An instance made with the plain constructor has a null list,
        /// and toXml then reports FailedParserError.
        /// </summary>
        public static SiamGetResponse New()
        {
            SiamGetResponse get_response = new SiamGetResponse();
            get_response.responses = new List<SiamGetItemResponse>();
            return get_response;
        }

        public List<SiamGetItemResponse> responses { get; set; }

        /// <summary>
        /// Returns the subcode_info attribute with its trailing space so fragments can be joined
        /// directly, or nothing when the info is null or empty.
        /// </summary>
        private string makeSubcodeInfoString(SiamGetItemResponse r)
        {
            if (string.IsNullOrEmpty(r.SubcodeInfo))
            {
                return "";
            }
            else
            {
                return string.Format("subcode_info=\"{0}\" ", SecurityElement.Escape(r.SubcodeInfo));
            }
        }

        /// <summary>
        /// Only a null subcode is left out; any other value is written as it formats.
        /// </summary>
        private string makeSubcodeString(SiamGetItemResponse r)
        {
            if (r.Subcode == null)
            {
                return "";
            }
            else
            {
                return string.Format("subcode=\"{0}\" ", r.Subcode);
            }
        }

        /// <summary>
        /// Builds the values block, signs it and wraps it in a get_response document that carries
        /// the given disposition. Any exception, including one from sign or
        /// makeXmlResponseDocument, gives FailedParserError with response set to null. Otherwise
        /// the result is always Success, whatever disposition was passed in.
        /// </summary>
        public DocumentDispositionCode toXml(DocumentDispositionCode disposition, out string response)
        {
            try
            {
                var sb = new StringBuilder();

                sb.Append("<si:values>\n");
                foreach (var value in responses)
                {

                    // One element per item, with the item value as its text content. The optional
                    // subcode, subcode_info and interpretAs attributes are omitted when unset.
                    sb.Append(
                        "<si:get_response_value " +
                        " name=\"" + SecurityElement.Escape(value.Name) + "\"" +
                        " code=\"" + value.Code + "\"" +
                        " info=\"" + SecurityElement.Escape(value.Info) + "\" " +
                        makeSubcodeString(value) +
                        makeSubcodeInfoString(value) +
                        (value.InterpretAs == null ? "" : "interpretAs=\"" + SecurityElement.Escape(value.InterpretAs) + "\" ") +
                        ">" + SecurityElement.Escape(value.Value) +
                        "</si:get_response_value>\n");
                }
                sb.Append("</si:values>");
                // Trim changes nothing here, because the block starts with '<' and ends with '>'.
                // That keeps the signed text identical to the embedded text. Adding leading or
                // trailing whitespace to the block would make them differ.
                string signature = sign(sb.ToString().Trim());

                response = makeXmlResponseDocument("get_response", signature, disposition, sb.ToString());
                return DocumentDispositionCode.Success;
            }
            catch (Exception e)
            {
                logger.warning("Failed to convert GetResponse to XML: " + e.Message);
                response = null;
                return DocumentDispositionCode.FailedParserError;
            }
        }

        #region Equals
        /// <summary>
        /// Two responses are equal only when they share the same responses list instance; separate
        /// lists with equal items compare unequal.
        /// </summary>
        public override bool Equals(SiamDirective other)
        {
            // If parameter is null, return false. 
            var rhs = other as SiamGetResponse;
            if ((object)rhs == null)
            {
                return false;
            }
            if (Object.ReferenceEquals(rhs.responses, this.responses))
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SiamGetResponse);
        }
        #endregion

        #region HashCode
        // <summary>
        // Return the HashCode of the object.
        // When two SiamGetResponse objects are equal, this function must return
        // the same value for both.
        // </summary>
        public override int GetHashCode()
        {
            // Uses the list's own hash, which matches the identity rule in Equals.
            int hash = 17;
            hash = hash * 23 + this.responses.GetHashCode();
            return hash;
        }
        #endregion

        #region Operator !=
        // <summary>
        // Implementation of the '!=' operator of the class.
        // </summary>
        // <param name="a">Left hand side object of the '!=' operator.</param>
        // <param name="b">Right hand side object of the '!=' operator.</param>
        // <returns>True when the two objects are NOT equals otherwise false.</returns>
        public static bool operator !=(SiamGetResponse a, SiamGetResponse b)
        {
            // Delegates to == so the null handling lives in one place.
            return !(a == b);
        }
        #endregion

        #region Operator ==
        // <summary>
        // Implementation of the '==' operator of the class.
        // </summary>
        // <param name="a">Left hand side object of the '==' operator.</param>
        // <param name="b">Right hand side object of the '==' operator.</param>
        // <returns>True when the two object are equals otherwise false.</returns>
        public static bool operator ==(SiamGetResponse a, SiamGetResponse b)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }
        #endregion
    }
}
