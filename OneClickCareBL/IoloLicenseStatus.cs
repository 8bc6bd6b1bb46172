namespace VAIOIntegrations.Tools
{
    public enum IoloLicenseStatus
    {
        VALID,
        NOTAVAILABLE
    }

    /// <summary>
    /// The tune-up tool engine of this machine: it can run when its tools can be made.
    /// </summary>
    public class IoloCommon
    {
        public bool CanIoloRun
        {
            get
            {
                try
                {
                    return ZalsaLia.AllaBex.ToolManager != null;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
        }
    }
}
