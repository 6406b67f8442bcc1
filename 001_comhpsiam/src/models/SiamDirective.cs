/*
 * Serves as the base type for the request directive and response models. It forces subclasses to
 * define equality and hashing, builds directives from request XML nodes through Create, and wraps
 * a response payload in the shared XML envelope. Create picks SiamGet, SiamPut or SiamExec by the
 * request type and fills them from node attributes. Response classes call makeXmlResponseDocument
 * from their toXml, and the dictionaries give the text written beside a disposition code.
 */
using com.hp.siam.core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace com.hp.siam.models
{
    public abstract class SiamDirective : IEquatable<SiamDirective>
    {
        protected Logger logger = Logger.Instance;

        protected SiamDirective() { } // do not allow instantiation of model, unless by factory method (ie 'static SiamDirective create(xmlnode)')

        /// <summary>
        /// Abstract so each directive type decides which fields count for equality; Equals(object)
        /// and the == operators are defined per subclass.
        /// </summary>
        public abstract bool Equals(SiamDirective other);

        public abstract override int GetHashCode();

        protected string sign(string XML)
        {
            return "";
        }

        /// <summary>
        /// Writes, in order, the XML declaration, a root element named si:tag with the framework
        /// and schema-instance namespaces, an empty header, the signature inside security/blob, the
        /// disposition and the payload. Signature and payload are inserted verbatim, so callers
        /// must escape them themselves.
        /// </summary>
        protected string makeXmlResponseDocument(string tag, string signature, DocumentDispositionCode dispositionCode, string payload)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");

            sb.Append("<si:" + tag + " xmlns:si=\"http://frameworks.example/siam\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://frameworks.example/siam siam.xsd\">\n");

            sb.Append("<si:header/>\n");

            sb.Append("<si:security><si:blob>\n");
            sb.Append(signature + "\n");
            sb.Append("</si:blob></si:security>\n");

            // The code attribute is the enum member name; its text comes from
            // DocumentDispositionCodesDictionary, and a code without an entry makes the indexer
            // throw KeyNotFoundException.
            sb.Append("<si:disposition code=\"" + dispositionCode.ToString() + "\">" + DocumentDispositionCodesDictionary[dispositionCode] + "</si:disposition>\n");

            sb.Append(payload + "\n");

            sb.Append("</si:" + tag + ">\n");

            return sb.ToString();
        }

        /// <summary>
        /// Only these five document codes have text; FailedRequestNotHandled, for one, has no
        /// entry.
        /// </summary>
        public static readonly Dictionary<DocumentDispositionCode, string> DocumentDispositionCodesDictionary =
            new Dictionary<DocumentDispositionCode, string>()
            {
                { DocumentDispositionCode.Success, "OK" },
                { DocumentDispositionCode.FailedEmptyObject, "Object may not be empty" },
                { DocumentDispositionCode.FailedParserError, "Document failed to parse correctly" },
                { DocumentDispositionCode.FailedSecurityError, "Permission denied" },
                { DocumentDispositionCode.FailedUnexpectedDirective, "Directive is not allowed in current context" }
            };

        public static readonly Dictionary<ItemDispositionCode, string> ItemDispositionCodeDictionary =
            new Dictionary<ItemDispositionCode, string>()
            {
                { ItemDispositionCode.Success, "OK" }, 
                { ItemDispositionCode.FailedItemNotKnown, "Item is not known." }, 
                { ItemDispositionCode.FailedNoPermission, "Permission denied." }, 
                { ItemDispositionCode.FailedIncorrectType, "Item type is incorrect for current context." }, 
                { ItemDispositionCode.FailedWriteNotAllowed, "Item is read-only." },
                { ItemDispositionCode.FailedTimeout, "The call did not complete in a timely fashion." },
                { ItemDispositionCode.FailedSystemError, "System error encountered. E.g. file system or WMI is corrupt/not supported." },
                { ItemDispositionCode.FailedNotSupported, "System (BIOS, OS, chipset, etc.) does not support the requested operation." },
                { ItemDispositionCode.FailedConnectionError, "System failed to establish connection." },
                { ItemDispositionCode.FailedOther, "Unknown error - please refer to the logs." }
            };

        /// <summary>
        /// Builds the directive for one request node. Every type requires a name attribute, and
        /// without it the attribute lookup returns null and throws NullReferenceException. The
        /// document-level password is applied first, and a withPassword attribute on the node then
        /// overrides it.
        /// </summary>
        public static SiamDirective Create(XmlNode node, SiamRequestDirectiveType type, XmlNamespaceManager ns, string password = null)
        {
            switch (type)
            {
                case SiamRequestDirectiveType.Get:
                    {
                        var getDirective = new SiamGet();

                        getDirective.Name = node.Attributes["name"].Value;
                        
						// maxLength is parsed with int.Parse, so a non-numeric value throws
						// FormatException; without the attribute MaxValueLength stays 0.
						if (node.Attributes["maxLength"] != null)
							getDirective.MaxValueLength = int.Parse(node.Attributes["maxLength"].Value);

						if (password != null)
                            getDirective.Password = password;

                        if (node.Attributes["withPassword"] != null)
                            getDirective.Password = node.Attributes["withPassword"].Value;
                        
                        return getDirective;
                    }
                case SiamRequestDirectiveType.Put:
                    {
                        var putDirective = new SiamPut();

                        putDirective.Name = node.Attributes["name"].Value;
                        
						if (node.Attributes["interpretAs"] != null)
                            putDirective.InterpretAs = node.Attributes["interpretAs"].Value;
                        
						if (password != null)
                            putDirective.Password = password;

						if (node.Attributes["withPassword"] != null)
                            putDirective.Password = node.Attributes["withPassword"].Value;

                        // The value is the node's whole inner text, including the text of any
                        // child elements.
                        putDirective.Value = node.InnerText;
                        
                        return putDirective;
                    }
                case SiamRequestDirectiveType.Exec:
                    {
                        // Parameters is created before parsing, so it is never null, merely empty
                        // when the node has no params.
                        var execDirective = new SiamExec() { Parameters = new SiamExecParameters() };

                        execDirective.Method = node.Attributes["name"].Value;

						// The XPath uses the si prefix, so ns must map that prefix or SelectNodes
						// throws an XPathException.
						XmlNodeList paramNodes = node.SelectNodes("si:params/si:param", ns);

                        if (password != null) execDirective.Password = password;

                        if (node.Attributes["withPassword"] != null)
                            execDirective.Password = node.Attributes["withPassword"].Value;

                        if (paramNodes != null)
                        {
                            foreach (XmlNode paramNode in paramNodes)
                            {
                                var p = new SiamExecParameter();
                                // Each param also needs a name attribute; InterpretAs stays null
                                // when interpretAs is absent.
                                p.Name = paramNode.Attributes["name"].Value;

                                if (paramNode.Attributes["interpretAs"] != null)
                                    p.InterpretAs = paramNode.Attributes["interpretAs"].Value;
                                p.Value = paramNode.InnerText;
                                execDirective.Parameters.Add(p);
                            }
                        }
                        
                        return execDirective;
                    }
                default:
                    throw new SiamFrameworkException("Unsupported message type");
            }
        }

    }
}
