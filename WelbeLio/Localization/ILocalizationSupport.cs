using System;


using MiteVel.Utilities;

namespace WelbeLio.Localization
{
    /// <summary>
    /// Region and culture names used to locate the per-region feature files. GetLangPath is
    /// combined with "features.xml", so its result is expected to be that file's folder and to have
    /// no trailing file name.
    /// </summary>
    public interface ILocalizationSupport
    {
        /// <summary>
        /// Get the current region.
        /// </summary>
        /// <returns>Express the region in 2-3 letter. Return Default if cannot know the region.</returns>
        String GetCurrentRegion();

        /// <summary>
        /// Gets the name of the localization directory.
        /// </summary>
        /// <returns>A <see cref="System.String"/> value representing culture name.</returns>
        String GetCurrentCultureName();

        /// <summary>
        /// Gets the langRegion directory path.
        /// </summary>
        /// <returns>A <see cref="System.String"/> value representing the directory path.</returns>
        String GetLangPath();

        /// <summary>
        /// Gets the region directory path.
        /// </summary>
        /// <returns>A <see cref="System.String"/> value representing the directory path.</returns>
        String GetRegionFolder();
    }
}
