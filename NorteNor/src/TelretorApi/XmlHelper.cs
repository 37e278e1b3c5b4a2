using System;
using System.Xml;

namespace NorteNor.TelretorApi
{
    /// <summary>
    /// Reads typed values from the service's XML, the way Mail.ToXml and the service write them.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// A null node gives default(T); Guid, int and DateTime (read as UTC) go through XmlConvert,
        /// anything else is the node's text.
        /// </summary>
        public static T GetValue<T>(XmlNode node)
        {
            if (node == null)
            {
                return default(T);
            }

            string text = node.InnerText;
            object value = text;
            if (typeof(T) == typeof(Guid))
            {
                value = XmlConvert.ToGuid(text);
            }
            else if (typeof(T) == typeof(int))
            {
                value = XmlConvert.ToInt32(text);
            }
            else if (typeof(T) == typeof(DateTime))
            {
                value = XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.Utc);
            }
            return (T)value;
        }

        /// <summary>
        /// A null node or a missing child gives default(T).
        /// </summary>
        public static T GetValue<T>(XmlNode node, string childName)
        {
            return node == null ? default(T) : GetValue<T>(node.SelectSingleNode(childName));
        }
    }
}
