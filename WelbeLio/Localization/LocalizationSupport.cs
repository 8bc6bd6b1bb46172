using System.ComponentModel.Composition;
using MiteVel.Utilities.VCUtilities;

namespace WelbeLio.Localization
{
    /// <summary>
    /// The installed language folder, &lt;program folder&gt;langregion\&lt;region&gt;\&lt;culture&gt;, in
    /// the form the callers' lists of allowed paths have: the one VCCommonFunc finds for the
    /// machine's country (else Default) and UI culture (else en-US).
    /// </summary>
    [Export(typeof(ILocalizationSupport))]
    public class LocalizationSupport : ILocalizationSupport
    {
        public string GetCurrentRegion()
        {
            string regionFolder = this.GetRegionFolder();
            return regionFolder.Substring(regionFolder.LastIndexOf('\\') + 1);
        }

        public string GetCurrentCultureName()
        {
            return VCCommonFunc.Instance.CultureFolder;
        }

        public string GetLangPath()
        {
            return VCCommonFunc.Instance.LanguagePath;
        }

        public string GetRegionFolder()
        {
            string langPath = this.GetLangPath();
            return langPath.Substring(0, langPath.LastIndexOf('\\'));
        }
    }
}
