/*
 * Reads XML attribute values by name with null-tolerant checks, so a null node or a missing
 * attribute gives false or an empty string instead of an exception. The XmlNode and XmlElement
 * overloads run the same steps, and the element form is picked when the caller's static type is
 * XmlElement.
 */
using System;
using System.Xml;

namespace BRIROTEC.Library
{
    public class ToolXml
    {
        /// <summary>
        /// True only when the attribute exists and its value is non-empty, so an attribute written
        /// as name="" counts as absent.
        /// </summary>
        public static bool HasAttribute(XmlNode elem, String attr)
        {
            if (elem == null)
                return false;

            if (elem.Attributes[attr] == null)
                return false;

            return (!string.IsNullOrEmpty(elem.Attributes[attr].Value));
        }

        public static bool HasAttribute(XmlElement elem, String attr)
        {
            if (elem == null)
                return false;

            if (elem.Attributes[attr] == null)
                return false;

            return (!string.IsNullOrEmpty(elem.Attributes[attr].Value));
        }

        /// <summary>
        /// Returns the empty string both for a missing attribute and for an empty value; call
        /// HasAttribute first when the two cases must be told apart.
        /// </summary>
        public static String GetAttributeString(XmlNode elem, String attr)
        {
            if (elem == null)
                return string.Empty;

            if (elem.Attributes[attr] == null)
                return string.Empty;

            return (elem.Attributes[attr].Value);
        }

        public static String GetAttributeString(XmlElement elem, String attr)
        {
            if (elem == null)
                return string.Empty;

            if (elem.Attributes[attr] == null)
                return string.Empty;

            return (elem.Attributes[attr].Value);
        }
    }

}
