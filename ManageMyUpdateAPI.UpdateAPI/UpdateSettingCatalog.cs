/*
 * Names update setting kinds; each member takes an implicit integer value from zero, in
 * declaration order.
 */
namespace ManageMyUpdateAPI.UpdateAPI
{
  public enum UpdateSettingCatalog
  {
    PELVOVANAutoUpdate,

    OnlyAutoUpdateCritical,

    VSSU,

    NotifyInternetVSSU,

    NotifyImportantInfomation,

    NotifyHighPriorityInformationOnly,

    NotifyShutdownRestartRequired,

    NotifyConnectedToPAYG,

    /// <summary>
    /// Last member, value 8; insert new members after it so existing values stay unchanged.
    /// </summary>
    AllowRestartLater,
  }
}
