/*
 * Declares loading, saving, restoring and cancelling of self-heal settings; every method except
 * saving returns a SelfHealConfigSettings instance.
 */
namespace SolveAPI
{
    public interface ISelfHealConfigSettingManager
    {
        SelfHealConfigSettings GetConfigSetting();
        void SaveConfigSetting(SelfHealConfigSettings configSettings);
        SelfHealConfigSettings RestoreConfigSetting();
        SelfHealConfigSettings Cancel();                
    }
}
