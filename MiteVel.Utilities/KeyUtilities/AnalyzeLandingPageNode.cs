using System;
using System.Linq;
using System.Xml;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// Reads a landing page section of Contacts.xml (CPUFDSection, BatterySection): its child
    /// elements (UrlValue, Redirect, Category ...) and the attributes that name the arguments
    /// the page is sent.
    /// </summary>
    public class AnalyzeLandingPageNode
    {
        /// <summary>
        /// Makes a section readable. Contacts.xml is kept plain, so a section is readable as it
        /// is when there is one.
        /// </summary>
        /// <returns>True when the section can be read</returns>
        public bool DecryptLandingPageNode(ref XmlNode node)
        {
            return node != null && node.HasChildNodes;
        }

        /// <summary>
        /// The landing page address, the text of a child of the section.
        /// </summary>
        /// <returns>The address, or an empty string</returns>
        public string GetLandingPageURL(XmlNode node, string childName)
        {
            return GetChildContent(node, childName);
        }

        /// <summary>
        /// The text of the first child of the section with a name.
        /// </summary>
        /// <returns>The trimmed text, or an empty string</returns>
        public string GetChildContent(XmlNode node, string childName)
        {
            XmlNode child = node == null ? null : node.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == childName);
            return child == null ? string.Empty : child.InnerText.Trim();
        }

        /// <summary>
        /// Whether the page handles a category: a Category child of the section has that text.
        /// </summary>
        public bool IsSupportCategory(XmlNode node, string category)
        {
            return node != null && node.ChildNodes.OfType<XmlElement>().Any(e => e.LocalName == "Category" && e.InnerText.Trim() == category);
        }

        /// <summary>
        /// Whether the page is sent an argument: the section's attribute of that name is "true".
        /// </summary>
        public bool IsPostArgbyProperty(XmlElement element, string property)
        {
            return element != null && string.Equals(element.GetAttribute(property), "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
