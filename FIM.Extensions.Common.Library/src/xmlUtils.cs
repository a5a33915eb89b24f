/*
 * Writes a default configuration file holding import and export page sizes and an export type,
 * once, at the given path. Each value becomes a child element of a single root, in a fixed order.
 */
using Microsoft.MetadirectoryServices;
using System.IO;
using System.Xml;

namespace FIM.Extensions.Common.Library {
    public class xmlUtils
    {

        public void createXMLConfig(string path, string importDefaultPageSize, string importMaxPageSize, string exportDefaultPageSize, string exportMaxPageSize, string MAExportType) 
        {
            // An existing file is left untouched, so later calls with other values do not change
            // it.
            if(!File.Exists(path)) 
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.AppendChild(xDoc.CreateXmlDeclaration("1.0", "utf-8", "yes"));
                XmlElement root = xDoc.CreateElement("FIMPowershellConfig");
                xDoc.AppendChild(root);

                // A null or empty value still adds the element, only without text, so all five
                // elements are always present.
                XmlElement el = xDoc.CreateElement("importDefaultPageSize");
                if (!string.IsNullOrEmpty(importDefaultPageSize))
                {
                    el.InnerText = importDefaultPageSize;
                }
                root.AppendChild(el);

                el = xDoc.CreateElement("importMaxPageSize");
                if (!string.IsNullOrEmpty(importMaxPageSize))
                {
                    el.InnerText = importMaxPageSize;
                }
                root.AppendChild(el);

                el = xDoc.CreateElement("exportDefaultPageSize");
                if (!string.IsNullOrEmpty(exportDefaultPageSize))
                {
                    el.InnerText = exportDefaultPageSize;
                }
                root.AppendChild(el);

                el = xDoc.CreateElement("exportMaxPageSize");
                if (!string.IsNullOrEmpty(exportMaxPageSize))
                {
                    el.InnerText = exportMaxPageSize;
                }
                root.AppendChild(el);

                el = xDoc.CreateElement("MAExportType");
                if (!string.IsNullOrEmpty(MAExportType))
                {
                    el.InnerText = MAExportType;
                }
                root.AppendChild(el);
                // The declaration added first makes the saved file begin with a UTF-8, standalone
                // XML header.
                xDoc.Save(path);
            }
        }

    }
}
