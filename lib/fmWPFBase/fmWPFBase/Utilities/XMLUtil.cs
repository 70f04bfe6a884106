using System.Xml;

namespace fmWPFBase.Utilities
{
    /// <summary>XML helpers.</summary>
    public static class XMLUtil
    {
        /// <summary>The value of the node's attribute; false when the node has no such attribute.</summary>
        public static bool GetAttribute(XmlNode node, string name, out string value) {
            value = node?.Attributes?[name]?.Value;
            return value != null;
        }
    }
}
