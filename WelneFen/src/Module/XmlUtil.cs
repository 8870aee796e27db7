/*
 * Converts objects and XML documents to strings and reads node text. ConvertXmlToString saves a
 * document indented into memory and reads it back as a string. The two getNodeText overloads read
 * text either by XPath or by child name; they report a missing node as an empty string and as null
 * respectively.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Xml.XPath;

namespace WelneFen.Module
{
    public class XmlUtil
    {
        public static string XmlSerialize<T>(T obj)
        {
            using (StringWriter sw = new StringWriter())
            {
                // Uses the runtime type of obj rather than T, so a derived object is written with
                // its own members, and a null obj throws. XML written to a StringWriter declares
                // utf-16 encoding.
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                serializer.Serialize(sw, obj);
                sw.Close();
                return sw.ToString();
            }
        }


        /// <summary>
        /// 将xml转为string
        /// </summary>
        /// <param name="xmlDoc">xmldocument</param>
        /// <returns></returns>
        public static string ConvertXmlToString(XmlDocument xmlDoc)
        {
            MemoryStream stream = new MemoryStream();
            // A null encoding writes UTF-8 and leaves the encoding attribute out of the
            // declaration.
            XmlTextWriter writer = new XmlTextWriter(stream, null);
            writer.Formatting = Formatting.Indented;
            xmlDoc.Save(writer);
            StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
            // Save leaves the stream position at the end, so it is reset to 0 before reading.
            stream.Position = 0;
            string xmlString = sr.ReadToEnd();
            sr.Close();
            stream.Close();
            return xmlString; ;
        }


        /// <summary>
        /// 获取节点的值
        /// </summary>
        /// <param name="doc">xmldocument</param>
        /// <param name="xpath">child.child.child</param>
        /// <returns></returns>
        public static string getNodeText(XmlDocument doc, string xpath)
        {
            var xNode = doc.SelectSingleNode(xpath);
            if (xNode != null)
            {
                // Empty or CDATA content returns InnerText, which unwraps the CDATA. Anything else
                // returns raw InnerXml, so <v>a&amp;b</v> gives "a&amp;b" and child elements come
                // back as markup.
                if (string.IsNullOrEmpty(xNode.InnerXml) || xNode.InnerXml.Trim().ToUpper().StartsWith("<![CDATA"))
                {
                    return xNode.InnerText;
                }
                else
                {
                    return xNode.InnerXml;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 通过node获取子节点的值
        /// </summary>
        /// <param name="parentNode">父节点</param>
        /// <param name="childNodeName">子节点名称</param>
        /// <returns></returns>
        public static string getNodeText(XmlNode parentNode, string childNodeName)
        {
            if (parentNode == null) return null;
            // The indexer returns the first child element with that name, or null when there is
            // none.
            if (parentNode[childNodeName] == null) return null;
            return parentNode[childNodeName].InnerText;
        }

    }
}
