using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// Checks an XML file against an XSD schema when it is created.
    /// </summary>
    public class XsdValidation
    {
        /// <summary>
        /// Validates the file.
        /// </summary>
        /// <param name="xmlPath">XML file</param>
        /// <param name="xsdPath">Its schema</param>
        public XsdValidation(string xmlPath, string xsdPath)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings { ValidationType = ValidationType.Schema, XmlResolver = null };
                using (Stream schema = File.OpenRead(xsdPath))
                {
                    settings.Schemas.Add(null, XmlReader.Create(schema));
                }
                settings.ValidationEventHandler += (sender, e) => { throw e.Exception; };
                using (Stream xml = File.OpenRead(xmlPath))
                using (XmlReader reader = XmlReader.Create(xml, settings))
                {
                    while (reader.Read())
                    {
                    }
                }
                Result = true;
            }
            catch (Exception)
            {
                Result = false;
            }
        }

        /// <summary>
        /// True when both files are there and the XML matches the schema.
        /// </summary>
        public bool Result { get; private set; }
    }
}
