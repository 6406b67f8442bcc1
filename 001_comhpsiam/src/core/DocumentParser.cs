/*
 * Turns a request XML string into a list of directive models and a disposition code. The text is
 * parsed, the root is checked against the expected kind, and header verbosity and a document-wide
 * password are read. Each item element is then handed to SiamDirective.Create, and the first
 * failure ends the call with its code.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using com.hp.siam.models;

namespace com.hp.siam.core
{
    /// <summary>
    /// Reads GET, PUT and EXEC request documents, whose elements are in Constants.SIAM_NAMESPACE,
    /// into directive models.
    /// </summary>
    internal class DocumentParser
    {
        private Logger logger = Logger.Instance;

        private static readonly Dictionary<SiamRequestDirectiveType, string> RootNames =
            new Dictionary<SiamRequestDirectiveType, string>()
            {
                { SiamRequestDirectiveType.Get, "get" },
                { SiamRequestDirectiveType.Put, "put" },
                { SiamRequestDirectiveType.Exec, "exec" }
            };

        /// <summary>
        /// Items are si:values/si:value for GET and PUT and si:methods/si:method for EXEC. A
        /// withPassword attribute on the root applies to every item, and si:header verbose="true"
        /// sets verboseMode.
        /// </summary>
        public DocumentDispositionCode DecodeRequestDirectives(string xml, out List<SiamDirective> directives, out bool verboseMode, SiamRequestDirectiveType type)
        {
            // Both outputs are set first so that every return path leaves them assigned; a later
            // item failure can still leave the items decoded before it in the list.
            directives = new List<SiamDirective>();
            verboseMode = false;

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (Exception e)
            {
                logger.warning("Request document failed to parse: " + e.Message);
                return DocumentDispositionCode.FailedParserError;
            }

            XmlElement root = doc.DocumentElement;
            // Namespace and local name must both match; a PUT document passed as a GET, for
            // example, gives FailedUnexpectedDirective and is not read.
            if (root.NamespaceURI != Constants.SIAM_NAMESPACE || root.LocalName != RootNames[type])
            {
                logger.warning("Expected a {0} document, got {1}", RootNames[type], root.Name);
                return DocumentDispositionCode.FailedUnexpectedDirective;
            }

            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("si", Constants.SIAM_NAMESPACE);

            XmlNode header = root.SelectSingleNode("si:header", ns);
            // Only the exact text "true" turns verbose on; "True" or "1" leave it off.
            verboseMode = header != null && header.Attributes["verbose"] != null && header.Attributes["verbose"].Value == "true";

            string password = root.HasAttribute("withPassword") ? root.GetAttribute("withPassword") : null;

            string itemPath = type == SiamRequestDirectiveType.Exec ? "si:methods/si:method" : "si:values/si:value";
            // The path is relative to the root, so item elements elsewhere in the document are
            // ignored.
            foreach (XmlNode node in root.SelectNodes(itemPath, ns))
            {
                try
                {
                    directives.Add(SiamDirective.Create(node, type, ns, password));
                }
                catch (Exception e)
                {
                    logger.warning("Request item failed to parse: " + e.Message);
                    return DocumentDispositionCode.FailedParserError;
                }
            }

            // A well-formed document with no elements at the item path fails as FailedEmptyObject.
            if (directives.Count == 0) return DocumentDispositionCode.FailedEmptyObject;

            return DocumentDispositionCode.Success;
        }
    }
}
