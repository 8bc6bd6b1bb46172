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
            string featuresPath = Path.Combine(new LocalizationSupport().GetLangPath(), "features.xml");
            MemoryStream features = new MemoryStream();
            try
            {
                if (!File.Exists(featuresPath) || !Aes.DecryptFile(featuresPath, ref features))
                {
                    this.Log("No plugin list in " + featuresPath, Category.Exception);
                    return;
                }
                XmlDocument document = new XmlDocument();
                document.Load(features);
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
            catch (XmlException exception)
            {
                this.Log("Plugin list not read: " + exception.Message, Category.Exception);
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
