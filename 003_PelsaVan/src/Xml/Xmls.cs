using System.Collections.Generic;
using System.Xml;

namespace PelsaVan.Xml
{
    /// <summary>
    /// Helpers over <see cref="XmlNode"/>.
    /// </summary>
    public static class Xmls
    {
        /// <summary>
        /// The node itself first, then each node above it up to the document. An attribute's next
        /// node is the element that owns it.
        /// </summary>
        public static IEnumerable<XmlNode> ParentNodes(XmlNode node)
        {
            while (node != null)
            {
                yield return node;
                var attribute = node as XmlAttribute;
                node = attribute != null ? attribute.OwnerElement : node.ParentNode;
            }
        }
    }
}
