/*
 * Keeps name/value settings in a static DataSet that is loaded from and saved to an XML file, and
 * offers small helpers for building and reading XmlDocument trees. Initialize must run first: it
 * records the path and either reads the file or builds an empty "Data" table with Name and Value
 * columns. GetOption and SetOption filter that table by name, and Store writes the whole DataSet
 * back as UTF-8. Because the state is static, all instances share one settings set and one file
 * name, and the latest Initialize replaces both. Most methods swallow errors: getters then return
 * an empty string and setters do nothing.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Xml;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    public class XMLHelper
    {
        public XMLHelper()
        {
        }

        /// <summary>
        /// Static, so it is shared by every instance; it is null until Initialize runs.
        /// </summary>
        private static DataSet _MyDataSet;
        private static string _ConfigFileName;

        public static string ConfigFileName
        {
            get
            {
                return _ConfigFileName;
            }
        }

        public void Initialize(string configFile)
        {
            try
            {
                _ConfigFileName = configFile;
                _MyDataSet = new DataSet("LocalSettings");
                // When the file exists, the table layout comes from the file. A file without a
                // "Data" table makes GetOption and SetOption fall into their catch blocks.
                if (File.Exists(configFile))
                {
                    // Read with the same UTF-8 encoding that Store writes with.
                    StreamReader objSR = new StreamReader(configFile, System.Text.Encoding.UTF8);
                    _MyDataSet.ReadXml(objSR);
                    objSR.Close();
                }
                else
                {
                    DataTable objDT = new DataTable("Data");
                    objDT.Columns.Add("Name", Type.GetType("System.String"));
                    objDT.Columns.Add("Value", Type.GetType("System.String"));
                    _MyDataSet.Tables.Add(objDT);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Store()
        {
            Store(_ConfigFileName);
        }

        /// <summary>
        /// There is no catch here, so I/O errors reach the caller. The path also becomes the new
        /// default for the parameterless Store.
        /// </summary>
        public static void Store(string configFile)
        {
            _ConfigFileName = configFile;
            StreamWriter objSW = new StreamWriter(configFile, false, System.Text.Encoding.UTF8);
            _MyDataSet.WriteXml(objSW);
            objSW.Close();
        }

        public string GetOption(string optionName)
        {
            try
            {
                DataView objDV = _MyDataSet.Tables["Data"].DefaultView;
                // Single quotes are doubled for the RowFilter literal; for example, O'Neil becomes
                // Name='O''Neil'. A null name filters on the empty string.
                objDV.RowFilter = "Name='" + (optionName ?? string.Empty).Replace("'", "''") + "'";
                if (objDV.Count > 0)
                {
                    // With duplicate names, the first matching row is returned. A null Value fails
                    // the cast and returns the empty string through the catch.
                    return (string)objDV[0]["Value"];
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Changes stay in memory until Store is called.
        /// </summary>
        public void SetOption(string optionName, string optionValue)
        {
            try
            {
                DataView objDV = _MyDataSet.Tables["Data"].DefaultView;
                objDV.RowFilter = "Name='" + (optionName ?? string.Empty).Replace("'", "''") + "'";
                if (objDV.Count > 0)
                {
                    objDV[0]["Value"] = optionValue;
                }
                else
                {
                    DataRow objDR = _MyDataSet.Tables["Data"].NewRow();
                    objDR["Name"] = optionName;
                    objDR["Value"] = optionValue;
                    _MyDataSet.Tables["Data"].Rows.Add(objDR);
                }
            }
            catch (Exception)
            {
            }
        }

        public void InitializeXMLFile(XmlDocument objXML)
        {
            try
            {
                // Adds the XML declaration as a processing instruction. A declaration must be the
                // first node, so this is meant for an empty document.
                var xmlAttribute = objXML.CreateProcessingInstruction("xml", "version='1.0' encoding='iso-8859-1'");
                objXML.AppendChild(xmlAttribute);
                objXML.CreateComment("Default File Version");
            }
            catch (Exception)
            {
            }
        }

        public void AddElement(XmlDocument objXML, XmlNode node, string elementName, string elementText)
        {
            try
            {
                XmlNode objNewNode;
                objNewNode = objXML.CreateNode(XmlNodeType.Element, elementName, string.Empty);
                objNewNode.InnerText = elementText;
                node.AppendChild(objNewNode);
            }
            catch (Exception)
            {
            }
        }

        public XmlNode CreateChildNode(XmlDocument objXML, XmlNode parentNode, string childNodeName)
        {
            XmlNode objNewNode = null;
            try
            {
                // Created with an empty namespace URI, like the nodes made by AddElement.
                objNewNode = objXML.CreateNode(XmlNodeType.Element, childNodeName, string.Empty);
                objNewNode.InnerText = string.Empty;
                parentNode.AppendChild(objNewNode);
            }
            catch (Exception)
            {
            }
            // Returns null when creating or appending the node failed.
            return objNewNode;
        }

        public string ReadNodeValues(XmlNode node, string tag, string key)
        {
            string sRetVal = string.Empty;
            XmlNodeList objChildren = node.ChildNodes;
            int j = 0;
            while (j < objChildren.Count)
            {
                // The tag is compared without regard to case but the key is compared exactly. The
                // last match across all matching tags wins, and the result is empty if nothing
                // matches.
                if (objChildren[j].Name.ToUpper() == tag.ToUpper())
                {
                    int i = 0;
                    while (i < objChildren[j].ChildNodes.Count)
                    {
                        if (objChildren[j].ChildNodes[i].Name == key)
                        {
                            sRetVal = objChildren[j].ChildNodes[i].InnerText;
                        }
                        i++;
                    }
                }
                j++;
            }
            return sRetVal;
        }

        public string ReadNodeValue(XmlNode node, string key)
        {
            string sRetVal = string.Empty;
            XmlNodeList objChildren = node.ChildNodes;
            int j = 0;
            while (j < objChildren.Count)
            {
                // The name must match exactly; the last matching direct child wins.
                if (objChildren[j].Name == key)
                {
                    sRetVal = objChildren[j].InnerText;
                }
                j++;
            }
            return sRetVal;
        }

        public XmlNodeList Get2LevelsChilds(XmlNode node, string key)
        {
            XmlNodeList sRetVal = null;
            XmlNodeList objChildren = node.ChildNodes;
            int j = 0;
            while (j < objChildren.Count)
            {
                int i = 0;
                while (i < objChildren[j].ChildNodes.Count)
                {
                    // Searches grandchildren of every child; the last match wins, and null is
                    // returned when none matches.
                    if (objChildren[j].ChildNodes[i].Name == key)
                    {
                        sRetVal = objChildren[j].ChildNodes[i].ChildNodes;
                    }
                    i++;
                }
                j++;
            }
            return sRetVal;
        }
    }
}
