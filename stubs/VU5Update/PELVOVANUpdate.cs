// Stand-in for the update agent's update component (VU5Update), which the update agent, another
// program, installs. It answers from the update agent's state as the VUAgentLib stand-in keeps it,
// the "Tag=value" lines of VUAgentLib.MiteVelObject.SettingsFile: the component is there when that
// file is; EnableSelfUpdate (the setting the tray hands to the agent) says whether this product's
// own update is enabled; SoftwareUpdateStatus and NeedRestart are the agent's answer to its last
// update check (5 checked, 7 or 8 no connection, any other value a failed check).
using System;
using System.Collections.Generic;
using System.IO;
using VUAgentLib;

namespace VU5Update
{
    public class PELVOVANUpdate
    {
        /// <summary>
        /// Whether the update component is installed.
        /// </summary>
        public bool IfVU5Available
        {
            get { return File.Exists(MiteVelObject.SettingsFile); }
        }

        /// <summary>
        /// The agent's answer to the software update check; needRestart is set when an update
        /// found needs a restart.
        /// </summary>
        public int GetSoftwareUpdateAvailableStatus(ref bool needRestart)
        {
            Dictionary<string, string> state = MiteVelObject.ReadSettings();
            string value;
            int status;
            needRestart = state.TryGetValue("NeedRestart", out value) && string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase);
            return state.TryGetValue("SoftwareUpdateStatus", out value) && int.TryParse(value, out status) ? status : 0;
        }

        /// <summary>
        /// The update program the agent starts (its VUStartPath setting); empty when not set.
        /// </summary>
        public string GetVUStartPath()
        {
            string value;
            return MiteVelObject.ReadSettings().TryGetValue("VUStartPath", out value) ? value : string.Empty;
        }

        /// <summary>
        /// Releases the component; the stand-in holds nothing.
        /// </summary>
        public void VUUnInitialize()
        {
        }
    }

    public static class PELVOVANUpdateCheckMgr
    {
        /// <summary>
        /// Whether this product's own update is enabled (the agent's EnableSelfUpdate setting).
        /// </summary>
        public static bool PELVOVANUpdateIsEnbale()
        {
            string value;
            return MiteVelObject.ReadSettings().TryGetValue(UpdateSettingTag.EnableSelfUpdate.ToString(), out value)
                && string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase);
        }
    }
}
