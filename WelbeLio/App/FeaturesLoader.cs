using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MiteVel.Utilities.KeyUtilities;
using WelbeLio.Localization;
using WelbeLio.Logger;

namespace WelbeLio.App
{
    /// <summary>
    /// A plug-in features.xml enables: its name and the paths of its BL and PL assemblies
    /// (&lt;name&gt;BL.dll and &lt;name&gt;PL.dll in the program folder).
    /// </summary>
    public class PluginDefinition
    {
        public string PluginName { get; set; }

        public string FullNameBL { get; set; }

        public string FullNamePL { get; set; }
    }

    /// <summary>
    /// Reads the plug-in list from the encrypted features.xml of the current language folder:
    /// every Plugin element under the root whose Enabled is "true".
    /// </summary>
    public class FeaturesLoader
    {
        private readonly ILogger logger;
        private readonly List<PluginDefinition> plugins = new List<PluginDefinition>();

        public FeaturesLoader(ILogger logger)
        {
            this.logger = logger;
        }

        public IEnumerable<PluginDefinition> Plugins
        {
            get { return this.plugins; }
        }

        public void PopulatePlugins()
        {
            this.plugins.Clear();
            XmlDocument document;
            try
            {
                document = LoadFeatures();
            }
            catch (XmlException exception)
            {
                this.Log("Plugin list not read: " + exception.Message, Category.Exception);
                return;
            }
            if (document == null)
            {
                this.Log("No plugin list in " + FeaturesPath, Category.Exception);
                return;
            }
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                XmlElement plugin = node as XmlElement;
                if (plugin == null || plugin.Name != "Plugin" || !string.Equals(plugin.GetAttribute("Enabled"), "true", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string name = plugin.GetAttribute("Name");
                this.plugins.Add(new PluginDefinition
                {
                    PluginName = name,
                    FullNameBL = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + "BL.dll"),
                    FullNamePL = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + "PL.dll")
                });
            }
        }

        private static string FeaturesPath
        {
            get { return Path.Combine(new LocalizationSupport().GetLangPath(), "features.xml"); }
        }

        /// <summary>
        /// The decrypted features.xml of the current language folder; null when there is none or
        /// it is not encrypted with the product's key.
        /// </summary>
        internal static XmlDocument LoadFeatures()
        {
            MemoryStream features = new MemoryStream();
            try
            {
                if (!File.Exists(FeaturesPath) || !Aes.DecryptFile(FeaturesPath, ref features))
                {
                    return null;
                }
                XmlDocument document = new XmlDocument();
                document.Load(features);
                return document;
            }
            finally
            {
                features.Dispose();
            }
        }

        private void Log(string message, Category category)
        {
            if (this.logger != null)
            {
                this.logger.Log(message, category, Priority.High);
            }
        }
    }
}
