using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;

namespace WelbeLio.Localization
{
    /// <summary>
    /// The installed language folders: &lt;program folder&gt;langregion\&lt;region&gt;\&lt;culture&gt;, in
    /// the form the callers' lists of allowed paths have.
    /// The region is the folder named after the machine's country, else Default; the culture is
    /// the UI culture where the region has a folder for it, else en-US.
    /// </summary>
    [Export(typeof(ILocalizationSupport))]
    public class LocalizationSupport : ILocalizationSupport
    {
        private const string DefaultRegion = "Default";
        private const string DefaultCulture = "en-US";

        private static string LangRegionFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory + "langregion"; }
        }

        public string GetCurrentRegion()
        {
            try
            {
                string country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                if (!string.IsNullOrEmpty(country) && Directory.Exists(LangRegionFolder + "\\" + country))
                {
                    return country;
                }
            }
            catch (ArgumentException)
            {
            }
            return DefaultRegion;
        }

        public string GetCurrentCultureName()
        {
            string culture = CultureInfo.CurrentUICulture.Name;
            if (!string.IsNullOrEmpty(culture) && Directory.Exists(this.GetRegionFolder() + "\\" + culture))
            {
                return culture;
            }
            return DefaultCulture;
        }

        public string GetLangPath()
        {
            return this.GetRegionFolder() + "\\" + this.GetCurrentCultureName();
        }

        public string GetRegionFolder()
        {
            return LangRegionFolder + "\\" + this.GetCurrentRegion();
        }
    }
}
